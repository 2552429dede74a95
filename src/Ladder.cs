using System;
using System.Collections.Generic;
using System.Linq;

namespace Kinsmen;

internal sealed class Standing
{
    public Standing(long id, string name, float level)
    {
        Id = id;
        Name = name;
        Level = level;
    }

    /// <summary>The person's id; long.MinValue marks the local person's own standing in a comparison.</summary>
    public long Id { get; }
    public string Name { get; }
    public float Level { get; }
}

/// <summary>The limit a skill is kept to and who sets it; a null holder means the limit comes from the settings alone.</summary>
internal sealed class Ceiling
{
    public Ceiling(float limit, string holder, float holderLevel)
    {
        Limit = limit;
        Holder = holder;
        HolderLevel = holderLevel;
    }

    public float Limit { get; }
    public string Holder { get; }
    public float HolderLevel { get; }
}

/// <summary>The settings the ladder runs on: gap, rate and minimum.</summary>
internal sealed class LadderSettings
{
    public LadderSettings(float gap, float rate, float minimum = 0.0f)
    {
        Gap = gap;
        Rate = rate;
        Minimum = minimum;
    }

    public float Gap { get; }
    public float Rate { get; }

    public float Minimum { get; }
}

/// <summary>
/// Pure arithmetic over the standings: levels are grouped wherever two neighbours
/// are more than the gap apart, and the top group is lowered towards a limit set
/// by the best of the group below.
/// </summary>
internal static class Ladder
{
    /// <summary>Lowers the part of a level above the limit by the rate, clamped to 0..1: 1 keeps it in full, 0 flattens to the limit, 0.5 halves it. Unchanged when there is no limit or the level is not above it.</summary>
    public static float Lower(float level, float? limit, float rate)
    {
        if (limit == null || level <= limit.Value)
            return level;
        // A rate outside 0..1 is clamped. Level 50, limit 35 and rate 0.5 give 42.5, while rate 2
        // gives 50.
        var share = Math.Min(1.0f, Math.Max(0.0f, rate));
        return limit.Value + (level - limit.Value) * share;
    }

    public static float Lower(float level, Ceiling ceiling, float rate) => Lower(level, ceiling?.Limit, rate);

    /// <summary>The holder's level plus the gap, but never below the minimum.</summary>
    public static float Limit(float best, float gap, float minimum) => Math.Max(best + gap, minimum);

    /// <summary>True when the minimum is what the limit comes to rather than a holder's level.</summary>
    public static bool ByMinimum(float best, float gap, float minimum) => minimum > best + gap;

    /// <summary>What the given level is kept to, null when it is not in the top group.</summary>
    public static Ceiling CeilingFor(IEnumerable<Standing> others, float level, float gap, float minimum)
    {
        var self = new Standing(long.MinValue, null, level);
        var split = Split(others.Concat(new[] { self }), gap);
        // A level equal to the one that starts the upper group counts as in it.
        if (split == null || self.Level < split.Value.level)
            return null;
        var best = split.Value.holder;
        var limit = Limit(best.Level, gap, minimum);
        return ByMinimum(best.Level, gap, minimum) ? new Ceiling(limit, null, 0.0f) : new Ceiling(limit, best.Name, best.Level);
    }

    /// <summary>What every standing counts as, keyed by id.</summary>
    public static Dictionary<long, float> CountAll(IEnumerable<Standing> standings, float gap, float rate, float minimum)
    {
        // Listed once, since the standings are read twice.
        var all = standings.ToList();
        var split = Split(all, gap);
        var result = new Dictionary<long, float>();
        foreach (var s in all)
        {
            // Only the first split counts. Every standing above it, however far up, is lowered
            // toward the same limit.
            var above = split != null && s.Level >= split.Value.level;
            result[s.Id] = above ? Lower(s.Level, Limit(split.Value.holder.Level, gap, minimum), rate) : s.Level;
        }
        return result;
    }

    /// <summary>The best standing below the split, or, when there is no split, the highest standing, ties going to the first name in ordinal order; null when there are none.</summary>
    public static Standing GroupBest(IEnumerable<Standing> standings, float gap)
    {
        var all = standings.ToList();
        var split = Split(all, gap);
        if (split != null)
            return split.Value.holder;
        // With no split this is the top standing, and ties go to the lowest name in ordinal order.
        return all.OrderByDescending(s => s.Level)
            .ThenBy(s => s.Name, StringComparer.Ordinal).FirstOrDefault();
    }

    /// <summary>
    /// Walks the standings from the lowest level up and returns the first place where
    /// the next level is more than the gap above the last: the level that starts the
    /// upper group and the standing just below it. Null when there is no such place.
    /// </summary>
    private static (float level, Standing holder)? Split(IEnumerable<Standing> standings, float gap)
    {
        Standing last = null;
        foreach (var s in standings.OrderBy(s => s.Level).ThenByDescending(s => s.Name, StringComparer.Ordinal))
        {
            // The test is strictly more than the gap, so neighbours exactly the gap apart stay in
            // one group. Levels 10, 20 and 50 with gap 15 split at 50 with holder 20, and with gap
            // 30 there is no split.
            if (last != null && s.Level - last.Level > gap)
                return (s.Level, last);
            last = s;
        }
        return null;
    }
}
