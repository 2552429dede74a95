using System;
using System.Collections.Generic;
using System.Globalization;

namespace Kinsmen;

/// <summary>
/// People the caps do not touch, listed comma separated by character name or by
/// numeric id.
/// </summary>
internal sealed class Exemptions
{
    /// <summary>
    /// Names match ignoring case, and Covers trims the name it is given.
    /// </summary>
    private readonly HashSet<string> _names = new(StringComparer.OrdinalIgnoreCase);
    private readonly HashSet<long> _ids = new();

    private Exemptions() { }

    public static Exemptions Parse(string text)
    {
        var result = new Exemptions();
        // Null text gives an empty list, and empty entries between commas are skipped.
        foreach (var raw in (text ?? "").Split(','))
        {
            var entry = raw.Trim();
            if (entry.Length == 0)
                continue;
            // Anything that parses as a whole number is taken as an id, so a name made only of
            // digits cannot be listed by name.
            if (long.TryParse(entry, NumberStyles.Integer, CultureInfo.InvariantCulture, out var id))
                result._ids.Add(id);
            else
                result._names.Add(entry);
        }
        return result;
    }

    /// <summary>True when either the id or the name puts this person among them.</summary>
    public bool Covers(long id, string name)
        => _ids.Contains(id) || (name != null && _names.Contains(name.Trim()));
}
