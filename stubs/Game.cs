// Stand-in for the game: the few of its classes and members the plug-in and the example call, under the game's
// own names. The server and the one local player share this process, as in a game the player hosts; nothing
// is drawn, and the skills window and the screen keep their texts for the host to read.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Character
{
    private readonly Skills m_skills;
    private readonly SEMan m_seman;

    protected Character()
    {
        m_skills = new Skills(this);
        m_seman = new SEMan(this);
    }

    public Skills GetSkills() => m_skills;

    public SEMan GetSEMan() => m_seman;
}

public class Player : Character
{
    public static Player m_localPlayer;

    private readonly long m_playerID;
    private readonly string m_playerName;

    public Player(long id, string name)
    {
        m_playerID = id;
        m_playerName = name;
    }

    public long GetPlayerID() => m_playerID;

    public string GetPlayerName() => m_playerName;
}

public class Skills
{
    public enum SkillType
    {
        Swords = 1, Knives, Clubs, Polearms, Spears, Axes, Bows, Crossbows, Unarmed, Pickaxes, ElementalMagic,
        BloodMagic, Blocking, Run, Jump, Dodge, Sneak, Swim, Ride, Crafting, Cooking
    }

    public class SkillDef
    {
        public SkillType m_skill;
        public Sprite m_icon;
    }

    public class Skill
    {
        public SkillDef m_info;
        public float m_level;
    }

    public readonly List<SkillDef> m_skills = new List<SkillDef>();
    private readonly Character m_player;
    private readonly Dictionary<SkillType, Skill> m_skillData = new Dictionary<SkillType, Skill>();

    public Skills(Character player)
    {
        m_player = player;
        foreach (var type in Enum.GetValues<SkillType>())
            m_skills.Add(new SkillDef { m_skill = type, m_icon = Art.Placeholder() });
    }

    public List<Skill> GetSkillList() => m_skillData.Values.ToList();

    /// <summary>The character's skill, learnt at level 0 the first time it is asked for.</summary>
    public Skill GetSkill(SkillType type)
    {
        if (!m_skillData.TryGetValue(type, out var skill))
            m_skillData[type] = skill = new Skill { m_info = m_skills.Find(d => d.m_skill == type) };
        return skill;
    }

    /// <summary>The level the skill counts as in play: the saved level as the character's effects change it.</summary>
    public float GetSkillLevel(SkillType type)
    {
        var level = m_skillData.TryGetValue(type, out var skill) ? skill.m_level : 0f;
        m_player.GetSEMan().ModifySkillLevel(type, ref level);
        return level;
    }
}

public class SEMan
{
    public static readonly int s_statusEffectRested = "Rested".GetHashCode();

    private readonly Character m_character;

    public SEMan(Character character) => m_character = character;

    /// <summary>No effect the stand-in's characters have changes a skill.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ModifySkillLevel(Skills.SkillType skill, ref float level) { }

    /// <summary>Fills the list the HUD shows; the stand-in's characters have no effects of their own.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void GetHUDStatusEffects(List<StatusEffect> effects) => effects.Clear();
}

public class StatusEffect : ScriptableObject
{
    public string m_name;
    public Sprite m_icon;

    public virtual string GetIconText() => "";
}

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;

    private readonly List<StatusEffect> m_StatusEffects = new List<StatusEffect>();

    private void Awake()
    {
        instance = this;
        m_StatusEffects.Add(new StatusEffect { name = "Rested", m_name = "Rested", m_icon = Art.Placeholder() });
    }

    public StatusEffect GetStatusEffect(int nameHash) => m_StatusEffects.Find(e => e.name.GetHashCode() == nameHash);
}

/// <summary>Blank placeholder art: opaque mid-grey.</summary>
internal static class Art
{
    public static Sprite Placeholder()
    {
        var texture = new Texture2D(32, 32, TextureFormat.RGBA32, false);
        texture.SetPixels32(Enumerable.Repeat(new Color32(128, 128, 128, 255), 32 * 32).ToArray());
        return Sprite.Create(texture, new Rect(0, 0, 32, 32), new Vector2(0.5f, 0.5f), 100f);
    }
}

/// <summary>A text window that runs typed commands and keeps the lines it shows.</summary>
public class Terminal : MonoBehaviour
{
    public delegate void ConsoleEvent(ConsoleEventArgs args);

    public static readonly Dictionary<string, ConsoleCommand> commands = new Dictionary<string, ConsoleCommand>(StringComparer.OrdinalIgnoreCase);

    public readonly List<string> m_chatBuffer = new List<string>();

    public void AddString(string text) => m_chatBuffer.Add(text);

    /// <summary>Runs a typed line, with or without the chat's leading slash; a line that names no command does nothing.</summary>
    public void TryRunCommand(string text)
    {
        var args = new ConsoleEventArgs(text.TrimStart('/'), this);
        if (args.Length > 0 && commands.TryGetValue(args[0], out var command))
            command.Action(args);
    }

    public class ConsoleCommand
    {
        public ConsoleCommand(string command, string description, ConsoleEvent action)
        {
            Description = description;
            Action = action;
            commands[command] = this;
        }

        public string Description { get; }
        internal ConsoleEvent Action { get; }
    }

    public class ConsoleEventArgs
    {
        public ConsoleEventArgs(string line, Terminal context)
        {
            Args = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            Context = context;
        }

        public string[] Args { get; }
        public Terminal Context { get; }
        public int Length => Args.Length;
        public string this[int i] => Args[i];
    }
}

public class Console : Terminal
{
    public static Console instance;

    private void Awake() => instance = this;
}

public class Chat : Terminal
{
    public static Chat instance;

    private void Awake() => instance = this;
}

public class MessageHud : MonoBehaviour
{
    public enum MessageType { Center }

    public static MessageHud instance;

    /// <summary>What the centre of the screen has shown, each with its icon's name.</summary>
    public readonly List<string> m_shown = new List<string>();

    private void Awake() => instance = this;

    public void ShowMessage(MessageType type, string text, int amount = 0, Sprite icon = null) =>
        m_shown.Add((icon ? "[" + icon.name + "] " : "") + text);
}

public class ZNet : MonoBehaviour
{
    public static ZNet instance;

    /// <summary>The network starts: this process serves the game it plays in.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
        instance = this;
        ZRoutedRpc.instance = new ZRoutedRpc();
    }

    public bool IsServer() => true;
}

/// <summary>
/// Named messages between peers. This process is the only peer and the server, so a message to the server, to
/// everybody or to this peer is handled here at once; a package arrives as a copy, read from its start.
/// </summary>
public class ZRoutedRpc
{
    public const long Everybody = 0L;
    public static ZRoutedRpc instance;

    private const long m_id = 1L;
    private readonly Dictionary<string, Action<long, object>> m_functions = new Dictionary<string, Action<long, object>>();

    public void Register<T>(string name, Action<long, T> f) => m_functions[name] = (sender, p) => f(sender, (T)p);

    public void InvokeRoutedRPC(string methodName, params object[] parameters) => InvokeRoutedRPC(m_id, methodName, parameters);

    public void InvokeRoutedRPC(long targetPeerID, string methodName, params object[] parameters)
    {
        if (targetPeerID != Everybody && targetPeerID != m_id) return;
        var p = parameters[0] is ZPackage package ? new ZPackage(package.GetArray()) : parameters[0];
        if (m_functions.TryGetValue(methodName, out var f)) f(m_id, p);
    }
}

public class ZPackage
{
    private readonly MemoryStream m_stream = new MemoryStream();
    private readonly BinaryWriter m_writer;
    private readonly BinaryReader m_reader;

    public ZPackage()
    {
        m_writer = new BinaryWriter(m_stream);
        m_reader = new BinaryReader(m_stream);
    }

    public ZPackage(byte[] data) : this()
    {
        m_stream.Write(data);
        m_stream.Position = 0;
    }

    public byte[] GetArray() => m_stream.ToArray();

    public void Write(long data) => m_writer.Write(data);
    public void Write(int data) => m_writer.Write(data);
    public void Write(float data) => m_writer.Write(data);
    public void Write(string data) => m_writer.Write(data);
    public long ReadLong() => m_reader.ReadInt64();
    public int ReadInt() => m_reader.ReadInt32();
    public float ReadSingle() => m_reader.ReadSingle();
    public string ReadString() => m_reader.ReadString();
}

public class SkillsDialog
{
    /// <summary>One row a skill the character has, in the order of Skills.GetSkillList.</summary>
    public readonly List<SkillRow> m_elements = new List<SkillRow>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Setup(Player player)
    {
        m_elements.Clear();
        foreach (var skill in player.GetSkills().GetSkillList())
            m_elements.Add(new SkillRow
            {
                m_levelText = ((int)Math.Floor(skill.m_level)).ToString(CultureInfo.InvariantCulture),
                m_tooltip = skill.m_info.m_skill.ToString()
            });
    }
}

/// <summary>A row of the skills window: the level it shows and its tooltip.</summary>
public class SkillRow
{
    public string m_levelText;
    public string m_tooltip;
}
