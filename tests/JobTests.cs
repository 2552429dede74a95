/*
 * Integration tests that start the plugin through Host in a fresh temp folder and check what the
 * player would see. Each folder holds a record file and, when given, a cfg file. Every test starts
 * Ann with Swords 60 and Bows 12. The tests then read levels, the screen, console replies and
 * shown messages, changing settings mid-test through the plugin's own config entries. Host and the
 * plugin keep static state, so parallel test runs are turned off.
 */
using System;
using System.IO;
using System.Linq;
using HarmonyLib;
using Kinsmen;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each job through the example's start: Ann at Swords 60 and Bows 12, Bob and Cid in the record.</summary>
public class JobTests
{
    /// <summary>
    /// Seen times in the record are Unix seconds; Cid is written 40 days (40 × 86400 seconds)
    /// before now, so the record treats him as long unseen.
    /// </summary>
    private static readonly long Now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();

    private static string Folder(string record = null, string cfg = null)
    {
        var folder = Path.Combine(Path.GetTempPath(), "kinsmen-" + Guid.NewGuid().ToString("N"));
        var config = Directory.CreateDirectory(Path.Combine(folder, "BepInEx", "config")).FullName;
        // Record lines are id, name, last-seen seconds and skill=level pairs, tab-separated, under
        // a versioned first line; a caller can pass any other text in place of this record.
        File.WriteAllText(Path.Combine(config, Plugin.Guid + ".record"), record ??
            $"kinsmen record 1\n2002\tBob\t{Now}\t1=10\n2003\tCid\t{Now - 40 * 86400}\t1=20\n2004\tDag\t{Now}\t1=20\n");
        if (cfg != null) File.WriteAllText(Path.Combine(config, Plugin.Guid + ".cfg"), cfg);
        return folder;
    }

    private static Player Ann(string folder) => Host.Start(folder, "1001", "Ann", "Swords=60", "Bows=12");

    private static float Level(Skills.SkillType skill) => Host.Player.GetSkills().GetSkillLevel(skill);

    /// <summary>
    /// Bind returns the entry the plugin already bound under that section and key with the same
    /// type. Setting its Value therefore saves the file and raises SettingChanged, just as a live
    /// change of the setting would.
    /// </summary>
    private static void Set<T>(string section, string key, T value) => Host.Plugin.Config.Bind(section, key, value, "").Value = value;

    [Fact]
    public void StartLoadsThePatchesAndTheCommand()
    {
        Ann(Folder());
        foreach (var method in new[] { AccessTools.Method(typeof(SEMan), "ModifySkillLevel"), AccessTools.Method(typeof(SEMan), "GetHUDStatusEffects"),
                     AccessTools.Method(typeof(SkillsDialog), "Setup"), AccessTools.Method(typeof(ZNet), "Awake") })
            Assert.Contains(Harmony.GetPatchInfo(method).Postfixes, p => p.owner == Plugin.Guid);
        Assert.True(Terminal.commands.ContainsKey("kinsmen"));
    }

    [Fact]
    public void TheServerKeepsTheRecordAndTheClientBuildsItsTable()
    {
        var folder = Folder();
        Ann(folder);
        var file = File.ReadAllText(Path.Combine(folder, "BepInEx", "config", Plugin.Guid + ".record"));
        // Ann is added under her id with both skills; Cid, unseen for 40 days, is gone; lines come
        // out in id order.
        Assert.Matches("^kinsmen record 1\n1001\tAnn\t\\d+\t1=60;7=12\n2002\tBob\t\\d+\t1=10\n2004\tDag\t\\d+\t1=20\n$", file);
        // Dag at 20 is the highest other Swords level; the limit 35 is his 20 plus a 15-level gap.
        Assert.Equal(35f, RecordClient.Table.Why(1, 60f).Limit);
    }

    [Fact]
    public void AFileThatIsNoRecordIsLeftAlone()
    {
        // Text without the record header is never overwritten, yet the command still lists Ann, so
        // the server keeps its record in memory.
        var folder = Folder("my notes\n");
        Ann(folder);
        Assert.Equal("my notes\n", File.ReadAllText(Path.Combine(folder, "BepInEx", "config", Plugin.Guid + ".record")));
        Assert.Contains("Ann (1001): Swords 60, Bows 12", Host.Type("kinsmen record"));
    }

    [Fact]
    public void AHeldSkillCountsLowerByTheRules()
    {
        Ann(Folder());
        // 60 is 25 above the limit of 35, and each of those levels counts a quarter: 35 + 25 ×
        // 0.25 = 41.25. Bows is not held, so it stays 12.
        Assert.Equal(41.25f, Level(Skills.SkillType.Swords));
        Assert.Equal(12f, Level(Skills.SkillType.Bows));
        Assert.True(KinsmenApi.TryCounted(1, 60f, out var counted, out var why));
        Assert.Equal((41.25f, "Swords counts as 41 here. Dag, at 20, sets the limit at 35; each level above it counts as 0.25 of a level."), (counted, why));
        Assert.True(KinsmenApi.TryHolder(1, 60f, out _, out var holder, out var holderLevel));
        Assert.Equal(("Dag", 20f), (holder, holderLevel));
        Assert.False(KinsmenApi.TryCounted(7, 12f, out _, out _));
        Assert.False(KinsmenApi.TryHolder(7, 12f, out _, out _, out _));

        Set("Rule", "FixedCaps", "Bows=10");
        // The hand-set cap of 10 gives 10 + 2 × 0.25 = 10.5.
        Assert.Equal(10.5f, Level(Skills.SkillType.Bows));
        // The exemption matches Ann by name in lower case.
        Set("Rule", "Exempt", "ann");
        Assert.Equal(60f, Level(Skills.SkillType.Swords));
        // The exemption is cleared first, so full Swords afterwards proves that Enabled alone
        // turns the rule off.
        Set("Rule", "Exempt", "");
        Set("General", "Enabled", false);
        Assert.Equal(60f, Level(Skills.SkillType.Swords));
    }

    [Fact]
    public void TheSkillsWindowShowsWhatAHeldSkillCountsAs()
    {
        Ann(Folder());
        var screen = Host.Screen();
        Assert.Contains("window: Swords 41 (Swords counts as 41 here. Dag, at 20, sets the limit at 35;", screen);
        Assert.Contains("window: Bows 12 (Bows)", screen);
    }

    [Fact]
    public void TheEffectIconShowsTheHeldCountWhileTheSettingIsOn()
    {
        Ann(Folder());
        Assert.Contains("effect: Kinsmen 1\n", Host.Screen());
        Set("Display", "ShowEffectIcon", false);
        Assert.DoesNotContain("effect:", Host.Screen());
    }

    [Fact]
    public void TheConsoleCommandAnswersEachWord()
    {
        Ann(Folder());
        Assert.StartsWith("console: kinsmen help: this list\n", Host.Type("kinsmen"));
        Assert.StartsWith("console: Kinsmen has no word \"nonsense\".\nkinsmen help", Host.Type("kinsmen nonsense"));
        Assert.Equal("console: Swords: 60, counts as 41.25\n", Host.Type("kinsmen held"));
        Assert.StartsWith("console: Swords: 35, Dag at 20 plus the gap\nKnives: 30, the minimum\n", Host.Type("kinsmen caps"));
        Assert.Equal("console: Ann (1001): Swords 60, Bows 12\nBob (2002): Swords 10\nDag (2004): Swords 20\n", Host.Type("kinsmen record"));
        Assert.Equal("console: The server forgot 0 character(s).\n", Host.Type("kinsmen forget Nobody"));
        // Forgetting matches names in any case.
        Assert.Equal("console: The server forgot 1 character(s).\n", Host.Type("kinsmen forget dag"));
        // Without Dag, Bob's 10 + 15 = 25 falls below the minimum of 30, so 30 + 30 × 0.25 = 37.5.
        Assert.Equal("console: Swords: 60, counts as 37.5\n", Host.Type("kinsmen held"));
        Assert.Equal("console: Name the character to forget: /kinsmen forget Name\n", Host.Type("kinsmen forget"));
        // An exemption by id works like one by name.
        Set("Rule", "Exempt", "1001");
        Assert.Equal("console: None of your skills counts lower here.\n", Host.Type("kinsmen held"));
        Assert.Equal("console: You are exempt: your skills count in full.\n", Host.Type("kinsmen caps"));
    }

    [Fact]
    public void TheJoinMessageNamesTheHeldSkillsOnceUnlessTurnedOff()
    {
        Ann(Folder());
        // Frames are run first so the join messages have been shown before they are read.
        Host.Frames(10f);
        Assert.Equal("chat: Kinsmen: Swords count lower here; type /kinsmen held for more.\ncentre: [Kinsmen knot] 1 of your skills count lower here.\n", Host.Shown());
        Ann(Folder(cfg: "[Display]\nShowJoinMessage = false\n"));
        Assert.Equal("", Host.Shown());
    }
}
