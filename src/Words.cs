/*
 * Builds every line of text the mod shows the player: tooltips, the replies of the kinsmen
 * command, record listings and the join messages. Callers pass raw levels, names and caps. Each
 * number goes through N, which uses the invariant culture, so the text reads the same whatever
 * locale the machine runs in.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Kinsmen;

/// <summary>
/// Every text the player reads, in one place.
/// </summary>
internal static class Words
{
    /// <summary>
    /// The "0.##" format drops trailing zeros and rounds to two places: 60f gives "60", 41.25f
    /// gives "41.25", and 1/3 gives "0.33".
    /// </summary>
    private static string N(float value) => value.ToString("0.##", CultureInfo.InvariantCulture);

    public static string HeldIcon(int held) => N(held);

    /// <summary>
    /// The counted level, the holder's level and the limit arrive as whole numbers, so this text
    /// reads "counts as 41" where the held line shows 41.25. A null holder means the limit comes
    /// from the server's settings rather than from another player.
    /// </summary>
    public static string Tooltip(string skill, int counted, string holder, int holderLevel, int limit, float rate) =>
        skill + " counts as " + N(counted) + " here. "
        + (holder == null ? "The server's settings set" : holder + ", at " + N(holderLevel) + ", sets")
        + " the limit at " + N(limit) + "; each level above it counts as " + N(rate) + " of a level.";

    /// <summary>The words of the kinsmen command, the word asked named first when it is not one of them.</summary>
    public static string Help(bool selftest, string asked)
    {
        var lines = new List<string>();
        // Asking for "help" in any case, or passing no word at all, gives the plain list; any
        // other word is first named as unknown.
        if (asked != null && asked.ToLowerInvariant() != "help")
            lines.Add("Kinsmen has no word \"" + asked + "\".");
        lines.Add("kinsmen help: this list");
        lines.Add("kinsmen held: your skills that count lower here, and what they count as");
        lines.Add("kinsmen caps: the limit on each held skill and where it comes from");
        lines.Add("kinsmen record: everyone the server keeps, with their levels in the held skills");
        lines.Add("kinsmen forget Name: the server forgets every character of that name");
        // The selftest line is added only when the caller says that command exists.
        if (selftest)
            lines.Add("kinsmen selftest: checks that Kinsmen works in this game");
        return string.Join("\n", lines);
    }

    public static string HeldLine(string skill, float level, float counted) =>
        skill + ": " + N(level) + ", counts as " + N(counted);

    public const string NoneHeld = "None of your skills counts lower here.";

    /// <summary>
    /// Caps set by hand take precedence, then the minimum; otherwise the holder is named, with
    /// "you" standing in for a null one, as in "Swords: 35, Dag at 20 plus the gap".
    /// </summary>
    public static string CapLine(string skill, Cap cap) =>
        skill + ": " + N(cap.Limit) + ", " + (cap.SetByHand ? "set by hand"
            : cap.ByMinimum ? "the minimum"
            : (cap.Holder ?? "you") + " at " + N(cap.HolderLevel) + " plus the gap");

    public const string NoCaps = "No skill is held here.";

    public const string Exempt = "You are exempt: your skills count in full.";

    /// <summary>
    /// For example "Ann (1001): Swords 60, Bows 12", with each level string built by Level.
    /// </summary>
    public static string RecordLine(string name, long id, IEnumerable<string> levels) =>
        name + " (" + id.ToString(CultureInfo.InvariantCulture) + "): " + string.Join(", ", levels);

    public static string Level(string skill, float level) => skill + " " + N(level);

    public const string EmptyRecord = "The record is empty.";

    public static string Forgot(int count) => "The server forgot " + N(count) + " character(s).";

    public static string JoinCentre(int count) => N(count) + " of your skills count lower here.";

    public static string JoinChat(IEnumerable<string> skills) =>
        "Kinsmen: " + string.Join(", ", skills) + " count lower here; type /kinsmen held for more.";
}
