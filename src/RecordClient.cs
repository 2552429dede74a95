using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

namespace Kinsmen;

/// <summary>
/// The local character's side of the record: sends its true levels to the server, keeps the record the server
/// sends back, builds the CountingTable from it and the rules, and tells the player about it.
/// </summary>
internal static class RecordClient
{
    private const float SendEvery = 5f;

    private static Record _record = new Record();
    private static float _nextSend;
    private static bool _greeted;

    public static CountingTable Table { get; private set; } = CountingTable.None;

    /// <summary>A new network is a new server: its record and the join message start over.</summary>
    internal static void Joined()
    {
        _record = new Record();
        Table = CountingTable.None;
        _nextSend = 0f;
        _greeted = false;
    }

    public static void Tick()
    {
        var player = Player.m_localPlayer;
        if (player == null || ZNet.instance.OrNull() == null || Time.time < _nextSend)
            return;
        _nextSend = Time.time + SendEvery;
        var skills = player.GetSkills().GetSkillList();
        var package = new ZPackage();
        package.Write(player.GetPlayerID());
        package.Write(player.GetPlayerName());
        package.Write(skills.Count);
        foreach (var skill in skills)
        {
            package.Write((int)skill.m_info.m_skill);
            package.Write(skill.m_level);
        }
        ZRoutedRpc.instance.InvokeRoutedRPC(RecordMessages.Levels, package);
    }

    internal static void OnRecord(string text)
    {
        _record = Record.Read(text, out var problems);
        foreach (var problem in problems)
            Plugin.Log.LogWarning("Kinsmen, the record from the server: " + problem);
        Rebuild();
        Greet();
    }

    public static void Rebuild()
    {
        var player = Player.m_localPlayer;
        Table = player == null || !Plugin.Enabled
            ? CountingTable.None
            : new CountingTable(_record, player.GetPlayerID(), HeldSkills(Plugin.SkillNames), Plugin.Settings,
                FixedCaps(Plugin.FixedCaps), Exemptions.Parse(Plugin.ExemptNames).Covers(player.GetPlayerID(), player.GetPlayerName()));
        HeldEffect.Refresh();
    }

    /// <summary>The skills a comma separated list names; a name the game does not know is named in the log and left out.</summary>
    internal static HashSet<int> HeldSkills(string text)
    {
        var held = new HashSet<int>();
        foreach (var entry in Entries(text))
            if (TryParseSkill(entry, out var skill)) held.Add(skill);
            else Plugin.WarnOnce("Skills, \"" + entry + "\"", new FormatException("not a skill the game knows; it is left free"));
        return held;
    }

    /// <summary>Skill=level entries; one that cannot be read is named in the log and left out.</summary>
    internal static Dictionary<int, float> FixedCaps(string text)
    {
        var caps = new Dictionary<int, float>();
        foreach (var entry in Entries(text))
        {
            var parts = entry.Split('=');
            if (parts.Length == 2 && TryParseSkill(parts[0], out var skill)
                && float.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var level))
                caps[skill] = level;
            else
                Plugin.WarnOnce("FixedCaps, \"" + entry + "\"", new FormatException("not Skill=level; it is left out"));
        }
        return caps;
    }

    private static IEnumerable<string> Entries(string text) =>
        (text ?? "").Split(',').Select(e => e.Trim()).Where(e => e.Length > 0);

    /// <summary>A number is a skill id as it stands; a name is the game's, case and spaces not mattering.</summary>
    private static bool TryParseSkill(string text, out int skill)
    {
        text = text.Replace(" ", "");
        if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out skill))
            return true;
        var found = Enum.TryParse(text, true, out Skills.SkillType type);
        skill = (int)type;
        return found;
    }

    public static string Name(Skills.SkillType skill) =>
        Enum.IsDefined(skill) ? skill.ToString() : ((int)skill).ToString(CultureInfo.InvariantCulture);

    public static int Whole(float level) => (int)Math.Floor(level);

    /// <summary>The character's skills that count lower now, at their true levels.</summary>
    internal static List<Skills.Skill> Lowered(Player player) =>
        player.GetSkills().GetSkillList().Where(s => Table.Why((int)s.m_info.m_skill, s.m_level) != null).ToList();

    public static string DescribeHeld()
    {
        var player = Player.m_localPlayer;
        var lowered = player == null ? new List<Skills.Skill>() : Lowered(player);
        if (lowered.Count == 0)
            return Words.NoneHeld;
        return string.Join("\n", lowered.Select(s => Words.HeldLine(Name(s.m_info.m_skill), s.m_level,
            Table.Lower((int)s.m_info.m_skill, s.m_level))));
    }

    public static string DescribeCaps()
    {
        var player = Player.m_localPlayer;
        if (player == null || !Table.Holds)
            return Table.Exempt ? Words.Exempt : Words.NoCaps;
        // The character's own entry holds the true levels the server has.
        var levels = _record.Find(player.GetPlayerID())?.Levels ?? new Dictionary<int, float>();
        return string.Join("\n", Table.Capped.OrderBy(id => id).Select(id =>
            Words.CapLine(Name((Skills.SkillType)id), Table.Cap(id, levels.GetValueOrDefault(id)))));
    }

    public static string DescribeRecord()
    {
        if (_record.Entries.Count == 0)
            return Words.EmptyRecord;
        var held = HeldSkills(Plugin.SkillNames).OrderBy(id => id).ToList();
        return string.Join("\n", _record.Entries.OrderBy(e => e.Name, StringComparer.OrdinalIgnoreCase).Select(e =>
            Words.RecordLine(e.Name, e.Id, held.Where(e.Levels.ContainsKey)
                .Select(id => Words.Level(Name((Skills.SkillType)id), e.Levels[id])))));
    }

    public static void AskToForget(string name) => ZRoutedRpc.instance?.InvokeRoutedRPC(RecordMessages.Forget, name);

    internal static void OnForgot(int count) => Console.instance.OrNull()?.AddString(Words.Forgot(count));

    /// <summary>Once a join, on the first record: which skills count lower here.</summary>
    private static void Greet()
    {
        var player = Player.m_localPlayer;
        if (_greeted || player == null)
            return;
        _greeted = true;
        var lowered = Lowered(player);
        if (!Plugin.ShowJoinMessage || lowered.Count == 0)
            return;
        MessageHud.instance.OrNull()?.ShowMessage(MessageHud.MessageType.Center, Words.JoinCentre(lowered.Count), 0,
            HeldEffect.IconFor(player)?.m_icon);
        Chat.instance.OrNull()?.AddString(Words.JoinChat(lowered.Select(s => Name(s.m_info.m_skill))));
    }
}
