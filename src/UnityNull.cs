namespace Kinsmen;

/// <summary>
/// Unity's == says null for a destroyed object that C#'s ?. still calls into: OrNull makes it a real null.
/// </summary>
internal static class UnityNull
{
    public static T OrNull<T>(this T obj) where T : UnityEngine.Object => obj ? obj : null;
}
