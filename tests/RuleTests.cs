/*
 * Unit tests that build the pieces directly, without the game host: the record's text format, the
 * pruning of unseen entries and forgetting by name; the ladder and counting table that turn other
 * levels into a limit; exemptions; the config parsers; and the icon recolouring.
 */
using System.Collections.Generic;
using System.Linq;
using Kinsmen;
using Xunit;
using Record = Kinsmen.Record;

/// <summary>The rules the jobs rest on.</summary>
public class RuleTests
{
    /// <summary>
    /// Each value becomes one player with id 2000 + i, name "P" + i, that Swords (skill 1) level,
    /// and seen time 100.
    /// </summary>
    private static Record Others(params float[] swords)
    {
        var record = new Record();
        for (var i = 0; i < swords.Length; i++)
            record.Note(2000 + i, "P" + i, new Dictionary<int, float> { [1] = swords[i] }, 100);
        return record;
    }

    [Fact]
    public void RecordWritesReadsAndForgets()
    {
        var text = "kinsmen record 1\n7\tAnn\t100\t1=60.5;7=12\n9\tBob\t50\t\n";
        // A well-formed record writes back exactly as it was read, including an entry with no
        // skills.
        Assert.Equal(text, Record.Read(text, out var problems).Write());
        Assert.Empty(problems);

        Assert.Empty(Record.Read("my notes\n7\tAnn\t100\t1=60\n", out problems).Entries);
        Assert.Equal(new[] { "not a Kinsmen record: the first line reads \"my notes\"" }, problems);

        var record = Record.Read("kinsmen record 1\n7\tAnn\t100\t1=x\n9\tBob\t50\t1=3\n", out problems);
        Assert.Equal(new[] { "line 2 cannot be read: 7\tAnn\t100\t1=x" }, problems);
        Assert.Equal(new long[] { 9 }, record.Entries.Select(e => e.Id));

        record.Note(7, "Ann", new Dictionary<int, float> { [1] = 60 }, 100);
        record.Note(8, "ann", new Dictionary<int, float>(), 100);
        // Others leaves out only the asking id, so both 7 and 8 are returned, even with names that
        // differ only in case.
        Assert.Equal(new[] { 7L, 8L }, record.Others(1, 9).Select(s => s.Id).OrderBy(i => i));
        // Bob, last seen at 50, is more than one day older than this time, so he is dropped;
        // entries seen at 100 stay.
        Assert.Equal(1, record.DropUnseen(50 + 86400 + 1, 1));
        Assert.NotNull(record.Find(7));
        // Exactly one day old is not yet unseen, so nothing is dropped.
        Assert.Equal(0, record.DropUnseen(100 + 86400, 1));
        // Forget matches names in any case, so it removes both Ann and ann.
        Assert.Equal(2, record.Forget("ANN"));
        Assert.Empty(record.Entries);
    }

    [Fact]
    public void LadderSplitsOnAStepWiderThanTheGap()
    {
        var others = new[] { new Standing(1, "A", 10), new Standing(2, "B", 20) };
        // Level 35 is not above B's 20 + 15, so there is no ceiling; 36 is above it.
        Assert.Null(Ladder.CeilingFor(others, 35, 15, 0));
        var ceiling = Ladder.CeilingFor(others, 36, 15, 0);
        Assert.Equal((35f, "B", 20f), (ceiling.Limit, ceiling.Holder, ceiling.HolderLevel));
        // A minimum of 40 exceeds 35, so the limit comes from no holder.
        Assert.Null(Ladder.CeilingFor(others, 36, 15, 40).Holder);
        // 35 + 15 × 0.5 = 42.5. A rate of 2 cannot lift the result above the real 50, and a
        // negative rate cannot push it below the limit.
        Assert.Equal(42.5f, Ladder.Lower(50, 35f, 0.5f));
        Assert.Equal(50f, Ladder.Lower(50, 35f, 2f));
        Assert.Equal(35f, Ladder.Lower(50, 35f, -1f));
        // 5 + 15 = 20 is below the minimum, so the limit is 30.
        Assert.Equal(30f, Ladder.Limit(5, 15, 30));
    }

    [Fact]
    public void CountingTableWalksTheOthers()
    {
        var settings = new LadderSettings(15, 0.5f);
        var table = new CountingTable(Others(10, 20), 1, new HashSet<int> { 1, 7 }, settings, new Dictionary<int, float> { [7] = 30 });
        Assert.Null(table.Why(1, 15));
        Assert.Null(table.Why(1, 20));
        Assert.Null(table.Why(1, 35));
        Assert.Equal(42.5f, table.Lower(1, 50));
        Assert.Equal("P1", table.Why(1, 50).Holder);
        // The fixed cap of 30 replaces the ladder for skill 7: 30 + 20 × 0.5 = 40.
        Assert.Equal(40f, table.Lower(7, 50));
        Assert.True(table.Cap(7, 0).SetByHand);

        var split = new CountingTable(Others(10, 40), 1, new HashSet<int> { 1 }, settings);
        Assert.Null(split.Why(1, 20));
        // The 30-level step from 10 to 40 is wider than the gap of 15, so the limit comes from the
        // player at 10: 25 + 25 × 0.5 = 37.5.
        Assert.Equal(37.5f, split.Lower(1, 50));

        var exempt = new CountingTable(Others(10, 20), 1, new HashSet<int> { 1 }, settings, exempt: true);
        Assert.Equal(50f, exempt.Lower(1, 50));
        Assert.False(exempt.Holds);
    }

    [Fact]
    public void ExemptionsMatchIdOrNameInAnyCase()
    {
        // Blank items are skipped; a name matches after trimming, in any case; a number matches
        // only an id.
        var exemptions = Exemptions.Parse("ann, , 42,");
        Assert.True(exemptions.Covers(1, " ANN"));
        Assert.True(exemptions.Covers(42, "Bob"));
        Assert.False(exemptions.Covers(1, "Bob"));
        Assert.False(exemptions.Covers(2, "42"));
        Assert.False(Exemptions.Parse(" , ").Covers(0, ""));
    }

    [Fact]
    public void SkillsAndFixedCapsParseLeavingOutWhatCannotBeRead()
    {
        // Gives Plugin.Log a source, if no earlier test has done so, before the parsers run.
        Plugin.Log ??= new BepInEx.Logging.ManualLogSource("Kinsmen");
        Assert.Equal(new[] { 1, 11, 250 }, RecordClient.HeldSkills("Swords, elemental Magic,,250, Dancing").OrderBy(i => i));
        // Unknown names and unreadable values are left out; spaces around "=" are allowed.
        Assert.Equal(new Dictionary<int, float> { [7] = 10, [6] = 7.5f }, RecordClient.FixedCaps("Bows=10, Nope=3, Swords=x, Axes = 7.5"));
    }

    [Fact]
    public void BronzeRecoloursGreyAndBrightPixelsKeepingAlpha()
    {
        var pixels = new byte[] { 128, 128, 128, 7, 255, 255, 255, 200 };
        Bronze.Recolour(pixels);
        // The fourth byte of each pixel, its alpha, comes through unchanged.
        Assert.Equal(new byte[] { 230, 161, 69, 7, 250, 175, 75, 200 }, pixels);
    }
}
