/*
 * Sets up a BepInEx plugin for the Valheim client and server that binds server-synchronised rules
 * through ServerSync, patches the game with Harmony and registers a "kinsmen" console command,
 * then defines the text-backed record of each character's true skill levels. Awake must create the
 * ConfigSync before any Rule call, since Rule registers each entry with it. Every rule change,
 * whether local or received, calls RecordClient.Rebuild, and Update ticks RecordClient once per
 * frame. The static accessors return built-in defaults while their entries are null, so other code
 * may read them before or without a successful Awake. Record keeps one entry per character id and
 * round-trips them through a header line followed by tab-separated lines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using ServerSync;
using UnityEngine;

namespace Kinsmen
{
    [BepInPlugin(Guid, Name, Version)]
    [BepInProcess("valheim.exe")]
    [BepInProcess("valheim_server.exe")]
    public class Plugin : BaseUnityPlugin
    {
        public const string Guid = "fennovex.Kinsmen";
        public const string Name = "Kinsmen";
        public const string Version = "0.2.0";
        private const string MinimumVersion = "0.2.0";

        internal static ManualLogSource Log;
        internal static Harmony Harmony;

        /// <summary>
        /// Each accessor falls back to the same default its binding uses when the entry is still
        /// null, so reads before Awake binds it give the same values as an untouched config.
        /// </summary>
        internal static bool Enabled => _enabled == null || _enabled.Value;
        internal static string SkillNames => _skills?.Value
            ?? "Swords, Knives, Clubs, Polearms, Spears, Axes, Bows, Crossbows, Unarmed, Pickaxes, ElementalMagic, BloodMagic, Blocking, Run, Jump, Dodge, Sneak, Swim, Ride, Crafting, Cooking";
        internal static int ForgetAfterDays => _forgetAfterDays?.Value ?? 30;
        internal static string FixedCaps => _fixedCaps?.Value ?? "";
        internal static string ExemptNames => _exempt?.Value ?? "";
        internal static bool ShowEffectIcon => _showEffectIcon == null || _showEffectIcon.Value;
        internal static bool ShowJoinMessage => _showJoinMessage == null || _showJoinMessage.Value;

        /// <summary>
        /// A new LadderSettings is built on every read, so a changed rule is seen at the next
        /// access without any cache to clear; the fallbacks 15, 0.25 and 30 match the bindings
        /// below.
        /// </summary>
        internal static LadderSettings Settings => new LadderSettings(
            _gap?.Value ?? 15f, _rate?.Value ?? 0.25f, _minimumCap?.Value ?? 30f);

        private static ConfigSync _sync;
        private static ConfigEntry<bool> _lockConfig;
        private static ConfigEntry<bool> _enabled;
        private static ConfigEntry<string> _skills;
        private static ConfigEntry<float> _gap;
        private static ConfigEntry<float> _rate;
        private static ConfigEntry<float> _minimumCap;
        private static ConfigEntry<int> _forgetAfterDays;
        private static ConfigEntry<string> _fixedCaps;
        private static ConfigEntry<string> _exempt;
        private static ConfigEntry<bool> _showEffectIcon;
        private static ConfigEntry<bool> _showJoinMessage;

        // A rule entry the server sends out: every copy anyone's game reads.
        private ConfigEntry<T> Rule<T>(string group, string name, T value, ConfigDescription description)
        {
            // Uses _sync, so this is only valid after Awake has assigned it.
            ConfigEntry<T> entry = Config.Bind(group, name, value, description);
            _sync.AddConfigEntry(entry).SynchronizedConfig = true;
            // Fires for edits made locally and for values pushed by the server alike, so whatever
            // RecordClient derives from the rules is rebuilt either way.
            entry.SettingChanged += (_, __) => RecordClient.Rebuild();
            return entry;
        }

        private void Awake()
        {
            Log = Logger;

            // Must come before the first Rule call, which adds entries to this instance; the
            // version fields are what ServerSync checks connecting peers against.
            _sync = new ConfigSync(Guid)
            {
                DisplayName = Name,
                CurrentVersion = Info.Metadata.Version.ToString(),
                MinimumRequiredVersion = MinimumVersion,
                ModRequired = true
            };
            // Bound with plain Bind rather than Rule, so it is not marked synchronised itself and
            // changing it triggers no rebuild; ServerSync reads it as the lock switch.
            _lockConfig = Config.Bind("General", "LockConfiguration", true,
                "Whether the server's rules override local settings. Admins are exempt. The display settings always stay local.");
            _sync.AddLockingConfigEntry(_lockConfig);

            _enabled = Rule("General", "Enabled", true, new ConfigDescription(
                "Whether held skills count lower. Off, every skill counts in full and the record is still kept."));
            _skills = Rule("Rule", "Skills", "Swords, Knives, Clubs, Polearms, Spears, Axes, Bows, Crossbows, Unarmed, Pickaxes, ElementalMagic, BloodMagic, Blocking, Run, Jump, Dodge, Sneak, Swim, Ride, Crafting, Cooking", new ConfigDescription(
                "The skills that can be held, separated by commas, by the game's own names as in the default value, " +
                "such as ElementalMagic, Unarmed and Ride (not the window's Fists and Riding); case and spaces do not matter. " +
                "A number stands for a skill another mod adds, by its id. A name Kinsmen does not know is named in the log and left free."));
            _gap = Rule("Rule", "OutlierGap", 15f, new ConfigDescription(
                "Walking up everyone's levels in a skill, the first step up wider than this splits off the characters far ahead; everyone below it counts in full. A character far ahead counts in full up to the best level below the step plus this many levels, and RateAbove for each level beyond, so one more level of training never lowers what a skill counts as. Smaller holds characters far ahead tighter, but also catches a normal step between two players sooner.",
                new AcceptableValueRange<float>(1f, 100f)));
            _rate = Rule("Rule", "RateAbove", 0.25f, new ConfigDescription(
                "What each level beyond that counts as: 0.25 is a quarter of a level, 0 holds the character there, 1 holds nobody.",
                new AcceptableValueRange<float>(0f, 1f)));
            _minimumCap = Rule("Rule", "MinimumCap", 30f, new ConfigDescription(
                "However low the rest of the group stands, a character far ahead always counts in full up to at least this level, and RateAbove for each level beyond: with everyone else at 1 Riding, a 35 counts as 31 rather than 20. It only raises the group's cap where that is lower; caps in FixedCaps stay as set. 0 turns it off.",
                new AcceptableValueRange<float>(0f, 100f)));
            _fixedCaps = Rule("Rule", "FixedCaps", "", new ConfigDescription(
                "Caps set by hand, replacing the group's cap for their skill, as Skill=level separated by commas, such as \"Swords=50, ElementalMagic=30\", with skill names as in Skills. Anyone above such a cap counts in full up to it and RateAbove beyond, whatever the group's levels; it holds a skill missing from Skills too. An entry Kinsmen cannot read is named in the log and left out. Empty by default."));
            _exempt = Rule("Rule", "Exempt", "", new ConfigDescription(
                "Characters whose skills always count in full, by name (any case) or by id for two of the same name, separated by commas. Their real levels still go into the record and still count for everyone else's limits. Empty by default."));
            _forgetAfterDays = Rule("Record", "ForgetAfterDays", 30, new ConfigDescription(
                "A character not seen on the server for this many days drops out of the record. 0 keeps everyone.",
                new AcceptableValueRange<int>(0, 3650)));

            // The display entries bypass Rule, so ServerSync never gets them and each player keeps
            // their own values.
            _showEffectIcon = Config.Bind("Display", "ShowEffectIcon", true,
                "Show an effect icon beside the others while any of your skills counts lower here.");
            _showJoinMessage = Config.Bind("Display", "ShowJoinMessage", true,
                "On joining, say in the middle of the screen and in chat which of your skills count lower here.");

            // Only the icon setting gets a change handler, so toggling it refreshes HeldEffect at
            // once.
            _showEffectIcon.SettingChanged += (_, __) => HeldEffect.Refresh();

            Harmony = new Harmony(Guid);
            try
            {
                // Patch classes are applied one by one; a throw from any of them reaches the
                // catch, which removes every patch applied so far under this Harmony id.
                Harmony.PatchAll(typeof(CapHook));
                Harmony.PatchAll(typeof(SkillsWindow));
                Harmony.PatchAll(typeof(HeldEffect));
                Harmony.PatchAll(typeof(RecordMessages));
            }
            catch (Exception e)
            {
                // Half patched would leave the game partly modded: take every
                // patch back out instead.
                Harmony.UnpatchSelf();
                Log.LogError("Kinsmen could not hook into the game and holds no skill this session: " + e);
                // Returning skips RegisterCommand, so no console command exists this session,
                // though Update still ticks RecordClient.
                return;
            }
            RegisterCommand();
            Log.LogInfo("Kinsmen " + Version + " loaded.");
        }

        private void Update()
        {
            RecordClient.Tick();
        }

        // A place that fails is named once in the log rather than every time.
        private static readonly HashSet<string> Warned = new HashSet<string>(StringComparer.Ordinal);

        /// <summary>
        /// Keyed by place with ordinal comparison: only the first failure for a place is logged,
        /// later ones are dropped even with a different exception, and the set is never cleared.
        /// </summary>
        internal static void WarnOnce(string place, Exception failure)
        {
            if (!Warned.Add(place)) return;
            Log.LogWarning("Kinsmen, " + place + ": " + failure);
        }

        /// <summary>
        /// Subcommand words compared case-insensitively; Help is told whether a "selftest" word is
        /// present, which RegisterCommand itself does not add.
        /// </summary>
        internal static readonly Dictionary<string, Action<Terminal.ConsoleEventArgs>> CommandWords =
            new Dictionary<string, Action<Terminal.ConsoleEventArgs>>(StringComparer.OrdinalIgnoreCase);

        private static void RegisterCommand()
        {
            CommandWords["forget"] = args =>
            {
                // Index 0 is the command and 1 the subcommand, so everything from index 2 is
                // joined with single spaces: "/kinsmen forget Two Words" asks to forget "Two
                // Words".
                string name = args.Length >= 3 ? string.Join(" ", args.Args, 2, args.Args.Length - 2) : "";
                if (name.Length == 0)
                {
                    args.Context.OrNull()?.AddString("Name the character to forget: /kinsmen forget Name");
                    return;
                }
                RecordClient.AskToForget(name);
            };
            CommandWords["record"] = args => args.Context.OrNull()?.AddString(RecordClient.DescribeRecord());
            CommandWords["caps"] = args => args.Context.OrNull()?.AddString(RecordClient.DescribeCaps());
            CommandWords["held"] = args => args.Context.OrNull()?.AddString(RecordClient.DescribeHeld());

            new Terminal.ConsoleCommand("kinsmen", "Kinsmen: type /kinsmen for its commands.", args =>
            {
                // An unknown or missing word falls through to help, which gets the asked word, or
                // null when none was typed.
                if (args.Length >= 2 && CommandWords.TryGetValue(args[1], out Action<Terminal.ConsoleEventArgs> action))
                {
                    action(args);
                    return;
                }
                string asked = args.Length >= 2 ? args[1] : null;
                args.Context.OrNull()?.AddString(Words.Help(CommandWords.ContainsKey("selftest"), asked));
            });
        }
    }

    // One character as the record holds it: their true levels, and when they
    // were last seen.
    internal sealed class RecordEntry
    {
        /// <summary>
        /// Levels are kept as the given dictionary; Record.Note passes its own copy, while ReadLine
        /// passes a dictionary it just built.
        /// </summary>
        public RecordEntry(long id, string name, long lastSeen, Dictionary<int, float> levels)
        {
            Id = id;
            Name = name;
            LastSeen = lastSeen;
            Levels = levels;
        }

        public long Id { get; }
        public string Name { get; }
        public long LastSeen { get; }
        /// <summary>
        /// Keys are skill ids, values the character's true level in that skill.
        /// </summary>
        public IReadOnlyDictionary<int, float> Levels { get; }
    }

    // The record of every character's true levels, written to and read from text.
    internal sealed class Record
    {
        /// <summary>
        /// Read accepts a text only when its first line equals this exactly.
        /// </summary>
        internal const string Header = "kinsmen record 1";
        private static readonly char[] Between = { ';' };

        /// <summary>
        /// Keyed by character id, so two characters sharing a name stay separate entries.
        /// </summary>
        private readonly Dictionary<long, RecordEntry> _entries = new Dictionary<long, RecordEntry>();

        public IReadOnlyCollection<RecordEntry> Entries => _entries.Values;

        public RecordEntry Find(long id)
        {
            return _entries.TryGetValue(id, out RecordEntry entry) ? entry : null;
        }

        /// <summary>
        /// Replaces any earlier entry whole: levels are not merged, and LastSeen becomes now. The
        /// name is cleaned so a tab or newline cannot break the line format Write produces.
        /// </summary>
        public void Note(long id, string name, IDictionary<int, float> levels, long now)
        {
            _entries[id] = new RecordEntry(id, Clean(name), now, new Dictionary<int, float>(levels));
        }

        public int DropUnseen(long now, int days)
        {
            if (days <= 0) return 0;
            // Units are seconds: with now 3,000,000 and 30 days, oldest is 3,000,000 - 2,592,000 =
            // 408,000, so an entry last seen at 400,000 is dropped. The 24L makes the product
            // long, so even 3650 days cannot overflow int.
            long oldest = now - days * 24L * 60L * 60L;
            // Ids are collected into a list first because removing from the dictionary while
            // enumerating its values would throw.
            List<long> gone = _entries.Values.Where(e => e.LastSeen < oldest).Select(e => e.Id).ToList();
            foreach (long id in gone) _entries.Remove(id);
            return gone.Count;
        }

        public int Forget(string name)
        {
            // The name is cleaned the same way Note cleans it, then matched ignoring case; every
            // match is removed, and 0 is returned when none matched.
            string wanted = Clean(name);
            List<long> gone = _entries.Values
                .Where(e => string.Equals(e.Name, wanted, StringComparison.OrdinalIgnoreCase))
                .Select(e => e.Id).ToList();
            foreach (long id in gone) _entries.Remove(id);
            return gone.Count;
        }

        /// <summary>
        /// Excludes only the asking id; a character with no level stored for the skill gets a
        /// Standing at 0, TryGetValue's default.
        /// </summary>
        public List<Standing> Others(int skill, long self)
        {
            return _entries.Values.Where(e => e.Id != self).Select(e =>
            {
                e.Levels.TryGetValue(skill, out float level);
                return new Standing(e.Id, e.Name, level);
            }).ToList();
        }

        /// <summary>
        /// Output is the header, then one line per entry sorted by id as id, name, last seen and
        /// skill=level pairs joined by semicolons in skill order, e.g. "5\tName\t100\t1=12.5;3=40".
        /// The "R" format lets floats read back unchanged, and invariant culture keeps dots as
        /// decimal points.
        /// </summary>
        public string Write()
        {
            var sb = new System.Text.StringBuilder(Header).Append('\n');
            foreach (RecordEntry e in _entries.Values.OrderBy(e => e.Id))
                sb.Append(e.Id.ToString(System.Globalization.CultureInfo.InvariantCulture)).Append('\t')
                  .Append(e.Name).Append('\t')
                  .Append(e.LastSeen.ToString(System.Globalization.CultureInfo.InvariantCulture)).Append('\t')
                  .Append(string.Join(";", e.Levels.OrderBy(l => l.Key)
                      .Select(l => l.Key.ToString(System.Globalization.CultureInfo.InvariantCulture) + "=" + l.Value.ToString("R", System.Globalization.CultureInfo.InvariantCulture))))
                  .Append('\n');
            return sb.ToString();
        }

        public static Record Read(string text, out List<string> problems)
        {
            problems = new List<string>();
            var record = new Record();
            // Null or empty text gives an empty record with no problems listed.
            if (string.IsNullOrEmpty(text)) return record;
            // Dropping carriage returns lets files with Windows line endings read the same; Split
            // always yields at least one element, so lines[0] exists.
            string[] lines = text.Replace("\r", "").Split('\n');
            if (lines[0] != Header)
            {
                // A database Kinsmen does not recognise is left alone, so that
                // a mistake with the file cannot take the group's numbers away.
                problems.Add("not a Kinsmen record: the first line reads \"" + Shorten(lines[0]) + "\"");
                return record;
            }
            for (int i = 1; i < lines.Length; i++)
            {
                // Blank lines are skipped, including the one after the trailing newline Write
                // always ends with.
                if (lines[i].Length == 0) continue;
                RecordEntry entry = ReadLine(lines[i]);
                if (entry == null) problems.Add("line " + (i + 1).ToString(System.Globalization.CultureInfo.InvariantCulture)
                    + " cannot be read: " + Shorten(lines[i]));
                else record._entries[entry.Id] = entry;
            }
            return record;
        }

        private static RecordEntry ReadLine(string line)
        {
            string[] cells = line.Split('\t');
            // Exactly four tab cells are required; any extra tab makes the line unreadable and it
            // is reported rather than guessed at.
            if (cells.Length != 4) return null;
            if (!long.TryParse(cells[0], System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out long id)) return null;
            if (!long.TryParse(cells[2], System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out long lastSeen)) return null;
            var levels = new Dictionary<int, float>();
            // An empty levels cell gives an entry with no levels, but one bad pair rejects the
            // whole line rather than just that pair.
            foreach (string pair in cells[3].Split(Between, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] rank = pair.Split('=');
                if (rank.Length != 2
                    || !int.TryParse(rank[0], System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out int skill)
                    || !float.TryParse(rank[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float level)) return null;
                levels[skill] = level;
            }
            return new RecordEntry(id, cells[1], lastSeen, levels);
        }

        /// <summary>
        /// Null becomes the empty string; tabs and line breaks become spaces before trimming.
        /// </summary>
        private static string Clean(string name) =>
            (name ?? "").Replace('\t', ' ').Replace('\r', ' ').Replace('\n', ' ').Trim();

        /// <summary>
        /// Caps quoted text in problem messages at 60 characters plus "...".
        /// </summary>
        private static string Shorten(string line) => line.Length > 60 ? line.Substring(0, 60) + "..." : line;
    }
}
