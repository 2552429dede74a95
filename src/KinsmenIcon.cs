namespace Kinsmen;

/// <summary>
/// The status effect shown on the bar; its icon text is the held count.
/// </summary>
internal sealed class KinsmenIcon : StatusEffect
{
    public int Held
    {
        get;
        set;
    }

    /// <summary>
    /// The icon's text is Held, formatted by Words.HeldIcon, and whoever owns the icon sets it.
    /// </summary>
    public override string GetIconText() => Words.HeldIcon(Held);
}
