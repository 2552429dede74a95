/*
 * Runs after status effects adjust a skill level and, for the local player only, replaces that
 * level with what RecordClient.Table.Lower makes of it.
 */
using HarmonyLib;

namespace Kinsmen;

[HarmonyPatch(typeof(SEMan), nameof(SEMan.ModifySkillLevel))]
static class CapHook
{
    private static readonly AccessTools.FieldRef<SEMan, Character> CharacterOf
        = AccessTools.FieldRefAccess<SEMan, Character>("m_character");

    /// <summary>Only the local player's own skills count lower.</summary>
    private static void Postfix(SEMan __instance, Skills.SkillType skill, ref float level)
    {
        if (CharacterOf(__instance) == Player.m_localPlayer)
            level = RecordClient.Table.Lower((int)skill, level);
    }
}
