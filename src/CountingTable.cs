using System;
using System.Collections.Generic;
using System.Linq;

namespace Kinsmen;

/// <summary>
/// The caps on this person's skills, worked out from the standings of the others
/// and from any fixed caps. A fixed cap takes the place of the ladder for its skill.
/// </summary>
internal sealed class CountingTable
{
    private readonly LadderSettings _settings;
    private readonly bool _exempt;
    private readonly Dictionary<int, Standing[]> _steps = new();
    private readonly Dictionary<int, float> _fixed = new();

    private CountingTable() { }

    /// <summary>
    /// None has no settings. It never reads them, because its empty tables make every method return
    /// before _settings is used.
    /// </summary>
    public static readonly CountingTable None = new();

    public CountingTable(Record record, long self, ISet<int> held, LadderSettings settings,
        IDictionary<int, float> fixedCaps = null, bool exempt = false)
    {
        _settings = settings;
        _exempt = exempt;
        if (fixedCaps != null)
            foreach (var pair in fixedCaps)
                _fixed[pair.Key] = pair.Value;
        foreach (var skill in held)
        {
            // A fixed cap replaces the ladder, so the skill gets no standings and BestBelowGap
            // never sees it.
            if (_fixed.ContainsKey(skill))
                continue;
            // This is the same order Ladder.Split uses, level ascending and ties by name
            // descending, so the walk below agrees with it.
            _steps[skill] = record.Others(skill, self)
                .OrderBy(s => s.Level).ThenByDescending(s => s.Name, StringComparer.Ordinal).ToArray();
        }
    }

    /// <summary>True when this person is not exempt and at least one skill is capped.</summary>
    public bool Holds => !_exempt && (_steps.Count > 0 || _fixed.Count > 0);

    /// <summary>True when this person is on the exemption list, the caps are not theirs.</summary>
    public bool Exempt => _exempt;

    /// <summary>What one of this person's skills counts as at the given level.</summary>
    public float Lower(int skill, float level)
    {
        if (_exempt)
            return level;
        if (_fixed.TryGetValue(skill, out var cap))
            return Ladder.Lower(level, cap, _settings.Rate);
        var holder = BestBelowGap(skill, level);
        return holder == null ? level : Ladder.Lower(level, Ladder.Limit(holder.Level, _settings.Gap, _settings.Minimum), _settings.Rate);
    }

    /// <summary>Who is setting the counting right now, or null when the level is not above any limit.</summary>
    public Ceiling Why(int skill, float level)
    {
        if (_exempt)
            return null;
        if (_fixed.TryGetValue(skill, out var cap))
            return level > cap ? new Ceiling(cap, null, 0f) : null;
        var holder = BestBelowGap(skill, level);
        if (holder == null)
            return null;
        var limit = Ladder.Limit(holder.Level, _settings.Gap, _settings.Minimum);
        if (level <= limit)
            return null;
        // When the minimum sets the limit, no person is named.
        return Ladder.ByMinimum(holder.Level, _settings.Gap, _settings.Minimum)
            ? new Ceiling(limit, null, 0f)
            : new Ceiling(limit, holder.Name, holder.Level);
    }

    /// <summary>What the cap on one of this person's skills is and how it got there, or null when none is set.</summary>
    public Cap Cap(int skill, float level)
    {
        // Unlike Why, a cap is reported even when the level is not above it.
        if (_fixed.TryGetValue(skill, out var cap))
            return new Cap(cap, null, 0f, true);
        if (!_steps.TryGetValue(skill, out var others))
            return null;
        // The person's own level joins the others under id long.MinValue with a null name. With no
        // split the highest standing is taken, and that can be this person's own.
        var everyone = Ladder.GroupBest(others.Concat(new[] { new Standing(long.MinValue, null, level) }), _settings.Gap);
        return new Cap(Ladder.Limit(everyone.Level, _settings.Gap, _settings.Minimum), everyone.Name, everyone.Level, false, Ladder.ByMinimum(everyone.Level, _settings.Gap, _settings.Minimum));
    }

    /// <summary>The skills that are being counted, whatever setting is holding them down.</summary>
    public IEnumerable<int> Capped => _steps.Keys.Concat(_fixed.Keys).Distinct();

    /// <summary>The other person the cap on one of these skills comes from, only where this person is actually above it.</summary>
    private Standing BestBelowGap(int skill, float level)
    {
        if (!_steps.TryGetValue(skill, out var others))
            return null;
        var gap = _settings.Gap;
        // Walks the sorted others with this person's level slotted in. runFrom keeps the last
        // level seen and holder keeps its standing. The first gap wider than Gap decides, as in
        // Ladder.Split.
        var below = false;
        float? runFrom = null;
        Standing holder = null;
        foreach (var o in others)
        {
            if (!below && level <= o.Level)
            {
                below = true;
                // On a tie the person stands with o, so nothing changes until o itself is handled.
                if (level < o.Level)
                {
                    if (runFrom != null && level - runFrom.Value > gap)
                        return holder;
                    runFrom = level;
                    // This person's own entry is now the last one seen, and it cannot hold a cap.
                    holder = null;
                }
            }
            if (runFrom != null && o.Level - runFrom.Value > gap)
                return level >= o.Level ? holder : null;
            runFrom = o.Level;
            holder = o;
        }
        // When above everyone, the person is capped only if they clear the highest other by more
        // than Gap. With others at 10 and 20, Gap 15 and level 50, the holder is 20, the limit 35,
        // and rate 0.5 gives 42.5.
        return !below && runFrom != null && level - runFrom.Value > gap ? holder : null;
    }
}
