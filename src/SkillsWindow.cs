using System.Globalization;
using HarmonyLib;

namespace Kinsmen;

/// <summary>
/// In the game's skills window, a held skill that counts lower shows what it counts as, and its tooltip says why.
/// </summary>
[HarmonyPatch(typeof(SkillsDialog), nameof(SkillsDialog.Setup))]
static class SkillsWindow
{
    private static void Postfix(SkillsDialog __instance, Player player)
    {
        // The window makes its rows in the order of the skill list.
        var skills = player.GetSkills().GetSkillList();
        for (var i = 0; i < skills.Count && i < __instance.m_elements.Count; i++)
        {
            if (!KinsmenApi.TryCounted((int)skills[i].m_info.m_skill, skills[i].m_level, out var counted, out var why))
                continue;
            __instance.m_elements[i].m_levelText = RecordClient.Whole(counted).ToString(CultureInfo.InvariantCulture);
            __instance.m_elements[i].m_tooltip = why;
        }
    }
}
