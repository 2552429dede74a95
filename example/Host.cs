// The host's part: starts the stand-in game as a game the player hosts, with the plug-in loaded as the mod
// loader loads it, and reads back what the player would see.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using BepInEx;
using HarmonyLib;
using Kinsmen;
using UnityEngine;

public static class Host
{
    private const float FrameTime = 0.1f;

    public static Plugin Plugin { get; private set; }
    public static Player Player { get; private set; }

    /// <summary>
    /// The game's folder holds BepInEx/config; args are the local character's id, name and true levels as
    /// Skill=level. A few seconds of frames pass before it returns.
    /// </summary>
    public static Player Start(string folder, params string[] args)
    {
        // What a process that ends would leave behind: components and patches of an earlier start.
        Application.Quit();
        new Harmony(Plugin.Guid).UnpatchSelf();
        _console = _chat = _centre = 0;
        Paths.ConfigPath = Path.Combine(folder, "BepInEx", "config");
        // The loader loads plug-ins before the game makes its world, network and player.
        Plugin = new GameObject().AddComponent<Plugin>();
        new GameObject().AddComponent<ObjectDB>();
        new GameObject().AddComponent<global::Console>();
        new GameObject().AddComponent<Chat>();
        new GameObject().AddComponent<MessageHud>();
        new GameObject().AddComponent<ZNet>();
        Player = Player.m_localPlayer = new Player(long.Parse(args[0], CultureInfo.InvariantCulture), args[1]);
        foreach (var pair in args.Skip(2).Select(a => a.Split('=')))
            Player.GetSkills().GetSkill(Enum.Parse<Skills.SkillType>(pair[0], true)).m_level =
                float.Parse(pair[1], CultureInfo.InvariantCulture);
        Frames(3f);
        return Player;
    }

    public static void Frames(float seconds)
    {
        for (var t = 0f; t < seconds; t += FrameTime)
            MonoBehaviour.Frame(FrameTime);
    }

    /// <summary>The HUD's effects, the skills window's rows and what each skill counts as in play.</summary>
    public static string Screen()
    {
        var text = new StringBuilder();
        var effects = new List<StatusEffect>();
        Player.GetSEMan().GetHUDStatusEffects(effects);
        foreach (var effect in effects)
            text.Append("effect: ").Append(effect.m_name).Append(' ').Append(effect.GetIconText()).Append('\n');
        var dialog = new SkillsDialog();
        dialog.Setup(Player);
        var skills = Player.GetSkills().GetSkillList();
        for (var i = 0; i < skills.Count; i++)
        {
            var type = skills[i].m_info.m_skill;
            text.Append("window: ").Append(type).Append(' ').Append(dialog.m_elements[i].m_levelText)
                .Append(" (").Append(dialog.m_elements[i].m_tooltip).Append(")\n")
                .Append("in play: ").Append(type).Append(' ')
                .Append(Player.GetSkills().GetSkillLevel(type).ToString(CultureInfo.InvariantCulture)).Append('\n');
        }
        return text.ToString();
    }

    /// <summary>Runs a line typed into the console, lets frames pass, and gives what the console, the chat and the centre of the screen newly show.</summary>
    public static string Type(string line)
    {
        global::Console.instance.TryRunCommand(line);
        Frames(0.5f);
        return Shown();
    }

    private static int _console, _chat, _centre;

    /// <summary>What the console, the chat and the centre of the screen show that was not read before.</summary>
    public static string Shown()
    {
        var text = new StringBuilder();
        Read("console", global::Console.instance.m_chatBuffer, ref _console, text);
        Read("chat", Chat.instance.m_chatBuffer, ref _chat, text);
        Read("centre", MessageHud.instance.m_shown, ref _centre, text);
        return text.ToString();
    }

    private static void Read(string place, List<string> lines, ref int read, StringBuilder text)
    {
        for (; read < lines.Count; read++)
            text.Append(place).Append(": ").Append(lines[read]).Append('\n');
    }
}
