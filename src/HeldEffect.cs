/*
 * Adds a status effect to the HUD list for the local player that shows how many skills are
 * currently lowered. The count comes from RecordClient.Lowered and is refreshed at most once per
 * CountEvery seconds, unless Refresh zeroes the next time. The icon object is made once and
 * reused, with its art taken from KnotIcon or, failing that, from the Blocking skill's icon.
 */
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace Kinsmen;

[HarmonyPatch(typeof(SEMan), nameof(SEMan.GetHUDStatusEffects))]
static class HeldEffect
{
    private static readonly AccessTools.FieldRef<SEMan, Character> CharacterOf
        = AccessTools.FieldRefAccess<SEMan, Character>("m_character");

    private static KinsmenIcon _icon;
    private const float CountEvery = 1f;
    private static int _held;
    private static float _nextCount;

    /// <summary>Start counting again at the next chance instead of waiting out the interval.</summary>
    public static void Refresh() => _nextCount = 0f;

    /// <summary>Counts now and then, but checks the setting on every call, so turning it off hides the icon at once.</summary>
    private static void Postfix(SEMan __instance, List<StatusEffect> effects)
    {
        if (CharacterOf(__instance) is not Player player || player != Player.m_localPlayer)
            return;
        // Time.time is never negative, so a _nextCount of 0 set by Refresh passes on the next
        // call.
        if (Time.time >= _nextCount)
        {
            _nextCount = Time.time + CountEvery;
            _held = RecordClient.Lowered(player).Count;
        }
        if (!Plugin.ShowEffectIcon || _held <= 0)
            return;
        var icon = Icon(player);
        if (icon == null)
            return;
        icon.Held = _held;
        effects.Add(icon);
    }

    internal static KinsmenIcon IconFor(Player player) => Icon(player);

    private static KinsmenIcon Icon(Player player)
    {
        if (_icon != null)
            return _icon;
        var art = KnotIcon.Make();
        if (art == null)
            foreach (var entry in player.GetSkills().m_skills)
                if (entry.m_skill == Skills.SkillType.Blocking)
                    art = entry.m_icon;
        // When neither source gives art, nothing is cached, so the next call tries again.
        if (art == null)
            return null;
        _icon = ScriptableObject.CreateInstance<KinsmenIcon>();
        _icon.name = "Kinsmen";
        _icon.m_name = "Kinsmen";
        _icon.m_icon = art;
        return _icon;
    }
}
