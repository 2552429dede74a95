namespace Kinsmen;

/// <summary>
/// What another mod may ask about one of the local player's skills: what it counts
/// as and why. Skills are given as the numbers of Skills.SkillType.
/// </summary>
public static class KinsmenApi
{
    /// <summary>
    /// Lets another mod check which set of calls it is talking to.
    /// </summary>
    public const int Version = 1;

    public static bool TryCounted(int skill, float savedLevel, out float counted, out string why)
    {
        counted = savedLevel;
        why = null;
        var table = RecordClient.Table;
        // Why decides first. When it is null the call returns false, with counted left at the
        // saved level and why left null.
        var ceiling = table.Why(skill, savedLevel);
        if (ceiling == null)
            return false;
        counted = table.Lower(skill, savedLevel);
        why = Words.Tooltip(RecordClient.Name((Skills.SkillType)skill), RecordClient.Whole(counted),
            ceiling.Holder, RecordClient.Whole(ceiling.HolderLevel), RecordClient.Whole(ceiling.Limit), Plugin.Settings.Rate);
        return true;
    }

    /// <summary>Who is doing the setting, holder is null when the cap comes from the settings alone.</summary>
    public static bool TryHolder(int skill, float savedLevel, out float counted, out string holder, out float holderLevel)
    {
        counted = savedLevel;
        holder = null;
        holderLevel = 0f;
        var table = RecordClient.Table;
        var ceiling = table.Why(skill, savedLevel);
        if (ceiling == null)
            return false;
        counted = table.Lower(skill, savedLevel);
        holder = ceiling.Holder;
        // With no holder, the limit is reported as the holder level rather than 0.
        holderLevel = ceiling.Holder == null ? ceiling.Limit : ceiling.HolderLevel;
        return true;
    }
}
