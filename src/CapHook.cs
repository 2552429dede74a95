using HarmonyLib;

namespace Kinsmen;

[HarmonyPatch(typeof(SEMan), nameof(SEMan.ModifySkillLevel))]
static class CapHook
{
    /// <summary>
    /// Reads SEMan's private m_character field by name, so the string must match the game's field.
    /// </summary>
    private static readonly AccessTools.FieldRef<SEMan, Character> CharacterOf
        = AccessTools.FieldRefAccess<SEMan, Character>("m_character");
}
