using System;
using System.Collections.Generic;
using System.IO;
using BepInEx;
using HarmonyLib;

namespace Kinsmen;

/// <summary>
/// Registers the messages between client and server when the game's network starts. The server end keeps the
/// record and its file in the loader's config folder.
/// </summary>
[HarmonyPatch(typeof(ZNet), "Awake")]
static class RecordMessages
{
    internal const string Levels = "Kinsmen_Levels";
    internal const string Forget = "Kinsmen_Forget";
    private const string Sync = "Kinsmen_Record";
    private const string Forgot = "Kinsmen_Forgot";

    private static Record _record;
    /// <summary>False for a file that is not a record, which the server then never writes over.</summary>
    private static bool _writable;

    private static string FilePath => Path.Combine(Paths.ConfigPath, Plugin.Guid + ".record");

    private static void Postfix(ZNet __instance)
    {
        var rpc = ZRoutedRpc.instance;
        RecordClient.Joined();
        rpc.Register<string>(Sync, (_, text) => RecordClient.OnRecord(text));
        rpc.Register<int>(Forgot, (_, count) => RecordClient.OnForgot(count));
        if (!__instance.IsServer())
            return;
        var text = File.Exists(FilePath) ? File.ReadAllText(FilePath) : "";
        _record = Record.Read(text, out var problems);
        foreach (var problem in problems)
            Plugin.Log.LogWarning("Kinsmen, the record file " + FilePath + ": " + problem);
        _writable = text.Length == 0 || text.Replace("\r", "").Split('\n')[0] == Record.Header;
        if (!_writable)
            Plugin.Log.LogWarning("Kinsmen leaves " + FilePath + " alone and keeps this session's record in memory only.");
        rpc.Register<ZPackage>(Levels, OnLevels);
        rpc.Register<string>(Forget, OnForget);
    }

    private static void OnLevels(long sender, ZPackage package)
    {
        var id = package.ReadLong();
        var name = package.ReadString();
        var levels = new Dictionary<int, float>();
        for (var count = package.ReadInt(); count > 0; count--)
            levels[package.ReadInt()] = package.ReadSingle();
        var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        _record.Note(id, name, levels, now);
        _record.DropUnseen(now, Plugin.ForgetAfterDays);
        Publish();
    }

    private static void OnForget(long sender, string name)
    {
        var count = _record.Forget(name);
        Publish();
        ZRoutedRpc.instance.InvokeRoutedRPC(sender, Forgot, count);
    }

    /// <summary>Writes the file and sends the record to everybody.</summary>
    private static void Publish()
    {
        var text = _record.Write();
        if (_writable)
            File.WriteAllText(FilePath, text);
        ZRoutedRpc.instance.InvokeRoutedRPC(ZRoutedRpc.Everybody, Sync, text);
    }
}
