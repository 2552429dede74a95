// Starts the game in the current folder with the plug-in loaded: dotnet run --project example -- 1001 Ann Swords=60 Bows=12
// Then each line of standard input is typed into the game's console.
Host.Start(System.IO.Directory.GetCurrentDirectory(), args);
System.Console.Write(Host.Shown() + Host.Screen());
for (var line = System.Console.ReadLine(); line != null; line = System.Console.ReadLine())
    System.Console.Write("> " + line + "\n" + Host.Type(line));
