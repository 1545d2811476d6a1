/*
 * Keeps one shared high-quality voice synthesizer in step with the configured DLL path, voice
 * folder and voice mode, and rebuilds it whenever that combination changes. The engine config and
 * the mode are merged into an InitPack. Each new pack goes through OnInitInfoChanged, which calls
 * Initialize under a lock and swaps the synthesizer, voice list and status properties together.
 * Dictionary updates from the data store provider go to whichever synthesizer is current. The
 * search methods look for a DLL and a voice folder and write them back into the engine config.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Runtime.Serialization;
using Microsoft.Extensions.Options;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using Cydevex.Extensions.BaseLibrary;
using Cydevex.Extensions.IO;
using Cydevex.Extensions.Linq;
using Cydevex.Extensions.Location;
using Cydevex.Extensions.Logging;
using Cydevex.SourceGenerators.Disposable;
using Cydevex.SourceGenerators.Logging;
using Cydevex.Voices.HitVoice;
using Cydevex.Voices.HitVoice.Setting;
using Cydevex.Voices.HitVoice.Synthesize;
using Cydevex.Voices.HitVoice.Dictionary;
using Cydevex.Voices.HitVoice3.Internal;
using ZLogger;

using Microsoft.Extensions.Logging;

namespace Cydevex.Voices.HitVoice3;

[Disposable("_d", false)]
[Logging("StaticLogger", "_logger")]
public sealed partial class HitVoiceV3SynthesizeSystem : IHitVoiceSynthesizeSystem
{
    /// <summary>
    /// Record equality matters here: DistinctUntilChanged and the guard in OnInitInfoChanged
    /// compare packs by their DLL path, voice path and mode values.
    /// </summary>
    sealed record InitPack(string Dll, string Voice, HitVoiceV3UseMode Mode);

    /// <summary>
    /// Holds the result of one Initialize call. Synthesizer is null and Voices is empty when the
    /// checks fail, and Status then carries the error text.
    /// </summary>
    sealed record InstancePack(
        HitVoiceGlobalV3Synthesizer? Synthesizer,
        IReadOnlyList<HitVoiceInfo> Voices,
        string Status,
        InitPack InitPack);

    private readonly IHitVoiceV3FunctionLock _functionLock;

    private readonly HitVoiceV3EngineConfigOwner _engineConfig;
    private readonly IOptionsMonitor<HitVoiceSetting> _settingManager;
    private readonly HitVoiceDataStoreProvider _dataStoreProvider;

    ReadOnlyReactivePropertySlim<InitPack> InitInfo { get; }
    ReactivePropertySlim<InstancePack> Instance { get; }
    ReactivePropertySlim<HitVoiceGlobalV3Synthesizer?> InternalSynthesizer { get; }
    ReactivePropertySlim<IReadOnlyList<HitVoiceInfo>> InternalVoices { get; }
    ReactivePropertySlim<string> InternalStatus { get; }

    public IReadOnlyReactiveProperty<HitVoiceGlobalV3Synthesizer?> Global => InternalSynthesizer;

    public IReadOnlyReactiveProperty<bool> Available { get; }

    public IReadOnlyReactiveProperty<FilePath> DllFile { get; }
    public IReadOnlyReactiveProperty<DirectoryPath> VoiceDirectory { get; }
    public IReadOnlyReactiveProperty<bool> IsValidDll { get; }
    public IReadOnlyReactiveProperty<bool> IsValidVoiceDir { get; }

    public IReadOnlyReactiveProperty<string> Status => InternalStatus;

    public IReadOnlyReactiveProperty<IReadOnlyList<HitVoiceInfo>> Voices => InternalVoices;

    public string EngineName { get; } = "法人向け高品質日本語音声";

    /// <summary>
    /// Serializes synthesizer swaps against GetSynthesizer and dictionary updates, so none of them
    /// sees a half-published state.
    /// </summary>
    private readonly object _lock = new();

    [IgnoreDataMember]
    readonly CompositeDisposable _d = new();

    public HitVoiceV3SynthesizeSystem(
        IHitVoiceV3FunctionLock functionLock,
        HitVoiceV3EngineConfigOwner engineConfig,
        IOptionsMonitor<HitVoiceSetting> settingManager,
        HitVoiceDataStoreProvider dataStoreProvider)
    {
        _functionLock = functionLock;
        _engineConfig = engineConfig;
        _settingManager = settingManager;
        _dataStoreProvider = dataStoreProvider;

        // The seed is built from the current config and mode so that the constructor can
        // initialize at once, without waiting for either stream to emit.
        InitInfo = Observable
            .CombineLatest(
                engineConfig,
                functionLock.VoiceMode,
                (setting, mode) => new InitPack(setting.V3DllPath.Path, setting.V3VoicePath.Path, mode))
           .DistinctUntilChanged()
           .ToReadOnlyReactivePropertySlim(new InitPack(
                engineConfig.CurrentValue.V3DllPath.Path,
                engineConfig.CurrentValue.V3VoicePath.Path,
                functionLock.VoiceMode.Value))
           .AddTo(_d);

        // Runs Initialize synchronously, so an exception thrown while building the synthesizer
        // propagates out of the constructor.
        Instance = new ReactivePropertySlim<InstancePack>(Initialize(InitInfo.Value)).AddTo(_d);
        InternalSynthesizer = new ReactivePropertySlim<HitVoiceGlobalV3Synthesizer?>(Instance.Value.Synthesizer).AddTo(_d);
        InternalVoices = new ReactivePropertySlim<IReadOnlyList<HitVoiceInfo>>(Instance.Value.Voices).AddTo(_d);
        InternalStatus = new ReactivePropertySlim<string>(Instance.Value.Status).AddTo(_d);
        DllFile = InitInfo.Select(x => x.Dll.AsFilePath()).ToReadOnlyReactivePropertySlim(InitInfo.Value.Dll.AsFilePath()).AddTo(_d);
        VoiceDirectory = InitInfo.Select(x => x.Voice.AsDirectoryPath()).ToReadOnlyReactivePropertySlim(InitInfo.Value.Voice.AsDirectoryPath()).AddTo(_d);
        IsValidDll = DllFile.Select(x => HitVoiceV3Files.IsValidDll(x)).ToReadOnlyReactivePropertySlim(HitVoiceV3Files.IsValidDll(DllFile.Value)).AddTo(_d);
        IsValidVoiceDir = VoiceDirectory.CombineLatest(functionLock.VoiceMode, (x, m) => HitVoiceV3Files.IsValidDirectory(x, m)).ToReadOnlyReactivePropertySlim(
            HitVoiceV3Files.IsValidDirectory(VoiceDirectory.Value, functionLock.VoiceMode.Value)).AddTo(_d);
        // True only when a synthesizer exists and at least one voice was read. A failed check
        // therefore makes it false, because it leaves a null synthesizer and an empty list.
        Available = InternalSynthesizer
            .CombineLatest(InternalVoices, (synthesizer, list) => synthesizer is not null
                                                                  && list.Any())
           .ToReadOnlyReactivePropertySlim()
           .AddTo(_d);

        // Later packs rebuild through OnInitInfoChanged. A pack equal to the one already built is
        // skipped by that method's guard while the synthesizer and voice count still hold.
        InitInfo.DistinctUntilChanged().Subscribe(OnInitInfoChanged).AddTo(_d);
        dataStoreProvider.Subscribe(OnDictionaryUpdated).AddTo(_d);
    }

    /// <summary>
    /// Reuses the current pack. A rebuild happens only when the guard fails, for example when there
    /// is no synthesizer or the voice count does not match the mode.
    /// </summary>
    public void Refresh()
    {
        OnInitInfoChanged(InitInfo.Value);
    }

    public IHitVoiceGlobalSynthesizer? GetSynthesizer()
    {
        lock (_lock)
        {
            return Global.Value;
        }
    }

    /// <summary>
    /// All voices share one synthesizer. It is returned only if some loaded voice has the requested
    /// kind, otherwise null.
    /// </summary>
    public IHitVoiceGlobalSynthesizer? GetSynthesizer(int kind)
    {
        lock (_lock)
        {
            return Voices.Value.Any(x => x.Kind == kind) ? Global.Value : null;
        }
    }

    /// <summary>
    /// Both a DLL and a voice folder must be found and valid, or the config stays as it is. The new
    /// paths go into the same config object that InitInfo is built from.
    /// </summary>
    public void SearchFiles(string baseFolder)
    {
        string? dllPath = FindDll(baseFolder);
        if (dllPath is null)
            return;

        string? voicePath = FindVoice(baseFolder);
        if (voicePath is null)
            return;

        if (ValidateDllPath(dllPath) && ValidateVoicePath(voicePath))
        {
            _engineConfig.CurrentValue = _engineConfig.CurrentValue with
            {
                V3DllPath = SpecialPath.FromPath(dllPath),
                V3VoicePath = SpecialPath.FromPath(voicePath)
            };
        }
    }

    public void SearchFiles()
    {
        string? dllPath = FindDll();
        if (dllPath is null)
            return;

        string? voicePath = FindVoice();
        if (voicePath is null)
            return;

        if (ValidateDllPath(dllPath) && ValidateVoicePath(voicePath))
        {
            _engineConfig.CurrentValue = _engineConfig.CurrentValue with
            {
                V3DllPath = SpecialPath.FromPath(dllPath),
                V3VoicePath = SpecialPath.FromPath(voicePath)
            };
        }
    }

    /// <summary>
    /// With a base directory only that folder is searched, and null is returned if it does not
    /// exist. Without one, the first hit wins in App, then UserAppLocal, then UserAppRoaming order.
    /// </summary>
    public string? FindDll(string? baseDirectory = null)
    {
        if (baseDirectory is not null)
        {
            return Directory.Exists(baseDirectory)
                ? HitVoiceV3Files.FindV3Dll(baseDirectory)
                : null;
        }

        IEnumerable<string?> files = GetDefaultFolders().Select(HitVoiceV3Files.FindV3Dll);

        return files.OfType<string>().FirstOrDefault();
    }

    /// <summary>
    /// Same search order as FindDll, but the voice folder is matched against the current voice
    /// mode.
    /// </summary>
    public string? FindVoice(string? baseDirectory = null)
    {
        if (baseDirectory is not null)
        {
            return Directory.Exists(baseDirectory)
                ? HitVoiceV3Files.FindV3VoiceDir(baseDirectory, _functionLock.VoiceMode.Value)
                : null;
        }

        IEnumerable<string?> files = GetDefaultFolders()
            .Select(s => HitVoiceV3Files.FindV3VoiceDir(s, _functionLock.VoiceMode.Value));

        return files.OfType<string>().FirstOrDefault();
    }

    public bool ValidateDllPath(string dll) => HitVoiceV3Files.IsValidDll(dll);

    public bool ValidateVoicePath(string voice) =>
        HitVoiceV3Files.IsValidDirectory(voice, _functionLock.VoiceMode.Value);

    private static IEnumerable<string> GetDefaultFolders()
    {
        yield return Directories.App;
        yield return Directories.UserAppLocal;
        yield return Directories.UserAppRoaming;
    }

    /// <summary>
    /// Skips the rebuild only when the pack is unchanged, a synthesizer exists and the voice count
    /// fits the mode. Example: the same pack in mode Use10 with 10 voices loaded returns early, but
    /// with 9 voices it rebuilds. Modes other than Use2 and Use10 skip only when the old list is
    /// empty.
    /// </summary>
    private void OnInitInfoChanged(InitPack initInfo)
    {
        lock (_lock)
        {
            if (Instance.Value is { } oldValue)
            {
                bool equals = oldValue.InitPack.Equals(initInfo);
                bool hasSynthesizer = oldValue.Synthesizer is not null;
                bool hasRightVoiceCount = initInfo.Mode switch
                {
                    HitVoiceV3UseMode.Use2 => InternalVoices.Value.Count == 2,
                    HitVoiceV3UseMode.Use10 => InternalVoices.Value.Count == 10,
                    _ => oldValue.Voices.Count == 0
                };
                if (equals && hasSynthesizer && hasRightVoiceCount)
                    return;
            }

            // The new instance is built before the old synthesizer is disposed. If Initialize
            // throws, the old synthesizer and properties remain as they were.
            var instance = Initialize(initInfo);
            InternalSynthesizer.Value?.Dispose();
            Instance.Value = instance;
            InternalSynthesizer.Value = instance.Synthesizer;
            InternalVoices.Value = instance.Voices;
            InternalStatus.Value = instance.Status;
        }
    }

    /// <summary>
    /// Any failed check returns a pack without a synthesizer and with the messages joined by CRLF
    /// as status. Otherwise every stored dictionary entry is registered and saved before the voices
    /// are listed.
    /// </summary>
    private InstancePack Initialize(InitPack initInfo)
    {
        string[] errors = CheckInitInfo(initInfo).ToArray();
        if (errors is { Length: > 0 })
        {
            return new InstancePack(
                null,
                Array.Empty<HitVoiceInfo>(),
                errors.JoinString("\r\n"),
                initInfo);
        }

        // Created outside the try block so that the catch can dispose it if any later step fails.
        var synthesizer = new HitVoiceGlobalV3Synthesizer(initInfo.Dll, initInfo.Voice);

        try
        {
            using IHitVoiceDictionaryOperation ops = synthesizer.OpenDictionary();
            foreach (var entry in _dataStoreProvider.GetEntries())
            {
                ops.RegWordEx2(entry);
            }

            ops.Save();

            var voices = HitVoiceV3Infos.GetVoices(initInfo.Voice, initInfo.Mode).ToArray();

            // The status reports how many voices were read, for example 10 in mode Use10 when the
            // folder yields ten entries.
            string status = $"{voices.Length}音声が正常に初期化されました。";

            return new InstancePack(
                synthesizer,
                voices,
                status,
                initInfo);
        }
        catch
        {
            // A synthesizer that is not handed out is ended here, then the error goes on.
            synthesizer.Dispose();
            throw;
        }
    }

    /// <summary>
    /// Mode None yields a single message and stops. Otherwise the DLL yields at most one message,
    /// either missing or not a high-quality DLL, and the voice folder adds one if missing, so there
    /// are two messages at most.
    /// </summary>
    private static IEnumerable<string> CheckInitInfo(InitPack initInfo)
    {
        if (initInfo.Mode == HitVoiceV3UseMode.None)
        {
            yield return "この製品グレードではサポートされていません。";
            yield break;
        }

        if (!File.Exists(initInfo.Dll))
        {
            yield return $"指定されたDLLファイル{initInfo.Dll}が存在しません。";
        }
        else if(!HitVoiceV3Files.IsV3Dll(initInfo.Dll))
        {
            yield return $"指定されたDLLファイル{initInfo.Dll}が高品質音声のものではありません。";
        }

        if (!Directory.Exists(initInfo.Voice))
        {
            yield return $"指定された音声フォルダー{initInfo.Voice}が存在しません。";
        }
    }



    /// <summary>
    /// With no current synthesizer the update is skipped. Exceptions are logged instead of
    /// rethrown, so a failing update does not propagate back into the data store provider's
    /// notification.
    /// </summary>
    private void OnDictionaryUpdated(IReadOnlyList<HitVoiceEntry> entries)
    {
        try
        {
            lock (_lock)
            {
                Global.Value?.UpdateDictionary(entries);
            }
        }
        catch (Exception ex)
        {
            _logger.OnError()?.ZLogError(ex, $"");
        }
    }
}
