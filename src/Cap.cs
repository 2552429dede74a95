namespace Kinsmen;

/// <summary>
/// The cap on one of this person's skills and where it comes from. SetByHand marks
/// a fixed cap; ByMinimum marks a limit that comes from the minimum setting rather
/// than from a holder's level.
/// </summary>
internal sealed class Cap
{
    /// <summary>
    /// Unlike Ceiling, Holder is kept even when ByMinimum is true. A fixed cap has no holder and a
    /// HolderLevel of 0.
    /// </summary>
    public Cap(float limit, string holder, float holderLevel, bool setByHand, bool byMinimum = false)
    {
        Limit = limit;
        Holder = holder;
        HolderLevel = holderLevel;
        SetByHand = setByHand;
        ByMinimum = byMinimum;
    }

    public float Limit { get; }

    public string Holder { get; }

    public float HolderLevel { get; }

    public bool SetByHand { get; }

    public bool ByMinimum { get; }
}
