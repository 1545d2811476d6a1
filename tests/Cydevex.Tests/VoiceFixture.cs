/*
 * Joins the parts of a HitVoiceV3SynthesizeSystem over a temporary folder: the HitVoice files
 * beside the test binaries are copied into an engine folder, and settings and dictionary entries
 * go to JSON files there. The constructor fills Config before Settings and sets the lock's mode
 * last. Start builds a fresh system from these shared parts on each call, and Dispose deletes the
 * whole folder.
 */
using System.Buffers;
using Cydevex.Extensions.Location;
using Cydevex.Extensions.Options;
using Cydevex.Stubs.Licence;
using Cydevex.Voices.HitVoice.Dictionary;
using Cydevex.Voices.HitVoice.Setting;
using Cydevex.Voices.HitVoice.Synthesize;
using Cydevex.Voices.HitVoice3;
using Cydevex.Voices.HitVoice3.Internal;

namespace Cydevex.Tests;

/// <summary>
/// The voice system joined as the program joins it, on a copy of the stand-in engine's folder.
/// </summary>
public sealed class VoiceFixture : IDisposable
{
    public string Folder { get; } = Directory.CreateTempSubdirectory("cydevex").FullName;
    public string Engine { get; }
    public string Dll => Path.Combine(Engine, "HitVoice.dll");
    public StandInHitVoiceV3FunctionLock Lock { get; } = new();
    public HitVoiceV3EngineConfigOwner Config { get; }
    public HitVoiceSettingOwner Settings { get; }
    public HitVoiceDataStoreProvider Store { get; }

    /// <summary>
    /// engine may be a nested relative path such as a/b/engine; CreateDirectory makes every missing
    /// level.
    /// </summary>
    public VoiceFixture(HitVoiceV3UseMode mode = HitVoiceV3UseMode.Use2, string engine = "engine")
    {
        Engine = Path.Combine(Folder, engine);
        Directory.CreateDirectory(Engine);
        // The user dictionary file is left out, so the one a test finds there is the file the
        // system wrote.
        foreach (var file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "HitVoice")).Where(x => !x.EndsWith(HitVoiceUserDicFile.FileName)))
        {
            File.Copy(file, Path.Combine(Engine, Path.GetFileName(file)));
        }
        var registry = new JsonSettingRegistry(SpecialPath.FromPath(Path.Combine(Folder, "Setting.json")));
        Config = new HitVoiceV3EngineConfigOwner(registry);
        Configure(Dll, Engine);
        Settings = new HitVoiceSettingOwner(registry);
        Store = new HitVoiceDataStoreProvider(SpecialPath.FromPath(Path.Combine(Folder, "dictionary.json")));
        Lock.SetModeForTest(mode);
    }

    /// <summary>
    /// Config and Settings share one registry file, so this rewrites the stored dll and voice
    /// paths.
    /// </summary>
    public void Configure(string dll, string voice) =>
        Config.CurrentValue = Config.CurrentValue with { V3DllPath = SpecialPath.FromPath(dll), V3VoicePath = SpecialPath.FromPath(voice) };

    public HitVoiceV3SynthesizeSystem Start() => new(Lock, Config, Settings, Store);

    /// <summary>
    /// Speak and SpeakSymbol return only the count of bytes written to a fresh buffer.
    /// </summary>
    public static async Task<int> Speak(IHitVoiceGlobalSynthesizer synthesizer, string text, HitVoiceSetting? setting = null)
    {
        var writer = new ArrayBufferWriter<byte>();
        await synthesizer.Synthesis(text, setting ?? new HitVoiceSetting(), writer, CancellationToken.None);
        return writer.WrittenCount;
    }

    public static async Task<int> SpeakSymbol(IHitVoiceGlobalSynthesizer synthesizer, string symbol, bool trimPause, HitVoiceSetting setting)
    {
        var writer = new ArrayBufferWriter<byte>();
        await synthesizer.SynthesisSymbol(symbol, trimPause, setting, writer, CancellationToken.None);
        return writer.WrittenCount;
    }

    public void Dispose() => Directory.Delete(Folder, true);
}
