/*
 * Tests the HitVoice V3 system built by VoiceFixture: startup status under each licence mode, bad
 * dll or voice paths and recovery through Refresh, the file search, synthesis lengths, symbol
 * trimming, dictionary edits, the voice catalogue and result codes. Synthesis checks compare
 * written byte counts against sums of Tone and Pause.
 */
using Cydevex.Voices.HitVoice.Dictionary;
using Cydevex.Voices.HitVoice.Interop;
using Cydevex.Voices.HitVoice.Setting;
using Cydevex.Voices.HitVoice3.Internal;
using static Cydevex.Tests.VoiceFixture;

namespace Cydevex.Tests;

public class VoiceTests
{
    /// <summary>
    /// Tone is 22050 × 8 / 100 × 2 = 3528 bytes and Pause is 22050 × 300 / 1000 × 2 = 13230 bytes.
    /// </summary>
    private const int Tone = 22050 * 8 / 100 * 2, Pause = 22050 * 300 / 1000 * 2;

    // H1, H3
    [Fact]
    public void EngineStartsUnderTheLicenceAndFollowsItsMode()
    {
        using var f = new VoiceFixture();
        // Entries stored before Start are written into the engine folder's user dictionary as
        // tab-separated word, reading and number.
        f.Store.SetEntries([new HitVoiceEntry("猫", "ネコ", 1)]);
        using var system = f.Start();

        Assert.Equal("2音声が正常に初期化されました。", system.Status.Value);
        Assert.Equal(["ツバキ", "ダイスケ"], system.Voices.Value.Select(x => x.Name));
        Assert.True(system.Available.Value);
        Assert.NotNull(system.GetSynthesizer(0));
        // Index 15 gives no synthesizer under Use2, and one once the mode turns to Use10.
        Assert.Null(system.GetSynthesizer(15));
        Assert.Equal("猫\tネコ\t1\n", File.ReadAllText(Path.Combine(f.Engine, HitVoiceUserDicFile.FileName)));

        var statuses = new List<string>();
        using var _ = system.Status.Subscribe(statuses.Add);
        // Changing the lock's mode alone reinitialises the system and publishes a second status,
        // with no Refresh call.
        f.Lock.SetModeForTest(HitVoiceV3UseMode.Use10);

        Assert.Equal(10, system.Voices.Value.Count);
        Assert.NotNull(system.GetSynthesizer(15));
        Assert.Equal(["2音声が正常に初期化されました。", "10音声が正常に初期化されました。"], statuses);
    }

    // H2, H3
    [Theory]
    [InlineData("none", "この製品グレードではサポートされていません。")]
    [InlineData("missing", "指定されたDLLファイル{dll}が存在しません。")]
    [InlineData("notV3", "指定されたDLLファイル{dll}が高品質音声のものではありません。")]
    [InlineData("noVoice", "指定された音声フォルダー{voice}が存在しません。")]
    public void BadConfigurationIsReportedUntilFixed(string fault, string status)
    {
        using var f = new VoiceFixture(fault == "none" ? HitVoiceV3UseMode.None : HitVoiceV3UseMode.Use2);
        // Each fault changes one input: a dll path where no file exists, an absent voice folder,
        // or the test assembly copied over the dll so the file exists but is not a V3 dll.
        var dll = fault == "missing" ? Path.Combine(f.Folder, "HitVoice.dll") : f.Dll;
        var voice = fault == "noVoice" ? Path.Combine(f.Folder, "voices") : f.Engine;
        if (fault == "notV3") File.Copy(typeof(VoiceFixture).Assembly.Location, dll, true);
        f.Configure(dll, voice);

        using var system = f.Start();

        Assert.Equal(status.Replace("{dll}", dll).Replace("{voice}", voice), system.Status.Value);
        Assert.Null(system.GetSynthesizer());
        Assert.False(system.Available.Value);
        Assert.Empty(system.Voices.Value);

        // Each fault is undone on the same input, a symbolic link supplying the missing folder,
        // then Refresh reinitialises.
        if (fault == "none") f.Lock.SetModeForTest(HitVoiceV3UseMode.Use2);
        if (fault == "missing") f.Configure(f.Dll, f.Engine);
        if (fault == "notV3") File.Copy(Path.Combine(AppContext.BaseDirectory, "HitVoice", "HitVoice.dll"), dll, true);
        if (fault == "noVoice") Directory.CreateSymbolicLink(voice, f.Engine);
        system.Refresh();

        Assert.Equal("2音声が正常に初期化されました。", system.Status.Value);
        Assert.NotNull(system.GetSynthesizer());
    }

    // H4
    [Fact]
    public void SearchFilesWritesBothPathsOrNone()
    {
        // f only supplies a valid engine two folders deep; only loses its .dat files, so its
        // folder holds no usable voice folder.
        using var f = new VoiceFixture(engine: Path.Combine("a", "b", "engine"));
        using var only = new VoiceFixture();
        foreach (var file in Directory.GetFiles(only.Engine, "*.dat")) File.Delete(file);
        using var system = only.Start();
        var before = only.Config.CurrentValue;

        // With no valid pair found the config record stays the same instance, so neither path is
        // written alone.
        system.SearchFiles(only.Folder);
        Assert.Same(before, only.Config.CurrentValue);
        Assert.False(system.ValidateVoicePath(only.Engine));
        Assert.Null(system.FindDll(Path.Combine(only.Folder, "nowhere")));

        system.SearchFiles(f.Folder);
        Assert.Equal(f.Dll, only.Config.CurrentValue.V3DllPath.Path);
        Assert.Equal(f.Engine, only.Config.CurrentValue.V3VoicePath.Path);
        Assert.Equal("2音声が正常に初期化されました。", system.Status.Value);

        // Without a folder the search is expected to land on the HitVoice folder beside the test
        // binaries.
        system.SearchFiles();
        Assert.Equal(Path.Combine(AppContext.BaseDirectory, "HitVoice"), only.Config.CurrentValue.V3VoicePath.Path);
        Assert.True(system.ValidateDllPath(only.Config.CurrentValue.V3DllPath.Path));
    }

    // H5
    [Fact]
    public async Task TextIsSpokenAsPcm()
    {
        using var f = new VoiceFixture();
        using var system = f.Start();
        var synthesizer = system.GetSynthesizer(0)!;

        // Each character gives one Tone and the text ends with one Pause: 5 × 3528 + 13230 = 30870
        // bytes; 7 characters give 37926.
        Assert.Equal(5 * Tone + Pause, await Speak(synthesizer, "こんにちは"));
        Assert.Equal(7 * Tone + Pause, await Speak(synthesizer, "こんにちは世界"));
        var fast = await Speak(synthesizer, "こんにちは世界", new HitVoiceSetting { Fast = 2.0f });
        // Fast 2.0 halves the length to 18963 bytes, within four either way.
        Assert.InRange(fast, (7 * Tone + Pause) / 2 - 4, (7 * Tone + Pause) / 2 + 4);
        Assert.Equal(0, await Speak(synthesizer, ""));
        await Assert.ThrowsAnyAsync<Exception>(() => Speak(synthesizer, new string('あ', 513)));
    }

    // H5, H6: a thread serves one synthesis with its own setting while another waits for it
    [Fact]
    public async Task SynthesesStartedTogetherKeepTheirOwnSettings()
    {
        using var f = new VoiceFixture();
        using var system = f.Start();
        var synthesizer = system.GetSynthesizer(0)!;
        HitVoiceSetting slow = new() { FixedSpeed = 100 }, fast = new() { FixedSpeed = 200 };
        // The pair measured one at a time is the reference every concurrent round must match.
        var alone = (await Speak(synthesizer, "こんにちは", slow), await Speak(synthesizer, "こんにちは", fast));

        for (var i = 0; i < 5; i++)
        {
            var together = await Task.WhenAll(Speak(synthesizer, "こんにちは", slow), Speak(synthesizer, "こんにちは", fast));
            Assert.Equal(alone, (together[0], together[1]));
        }
    }

    // H6
    [Theory]
    [InlineData("コンニチワ", false, true, 5 * Tone)]
    [InlineData("コンニチワ。", false, true, 6 * Tone + Pause)]
    [InlineData("コンニチワ。", true, true, 6 * Tone)]
    [InlineData("コンニチワ", true, false, 5 * Tone + Pause)]
    [InlineData("  ", true, true, 0)]
    public async Task SymbolsAreSpokenWithTheTailTrimmedWhenAsked(string symbol, bool trimPause, bool trimTail, int length)
    {
        using var f = new VoiceFixture();
        using var system = f.Start();

        Assert.Equal(length, await SpeakSymbol(system.GetSynthesizer()!, symbol, trimPause, new HitVoiceSetting { TrimTailIfNonEolSymbol = trimTail }));
    }

    // H7
    [Fact]
    public async Task DictionaryEntriesChangeHowWordsAreSpoken()
    {
        using var f = new VoiceFixture();
        using var system = f.Start();
        var synthesizer = system.GetSynthesizer()!;
        // The stored reading ネコ turns one Tone into two on the same synthesizer instance.
        Assert.Equal(Tone + Pause, await Speak(synthesizer, "猫"));

        f.Store.SetEntries([new HitVoiceEntry("猫", "ネコ", 1)]);
        Assert.Same(synthesizer, system.GetSynthesizer());
        Assert.Equal(2 * Tone + Pause, await Speak(synthesizer, "猫"));

        using (var ops = synthesizer.OpenDictionary())
        {
            // Registering 猫 again replaces its reading and deleting an absent word passes; an
            // empty word, a Latin reading or a negative number throws.
            ops.RegWordEx2(new HitVoiceEntry("猫", "ネコネコ", 0));
            ops.RegWordEx2(new HitVoiceEntry("犬", "イヌ", 0));
            Assert.Throws<Exception>(() => ops.RegWordEx2(new HitVoiceEntry("", "ネコ", 0)));
            Assert.Throws<Exception>(() => ops.RegWordEx2(new HitVoiceEntry("鳥", "tori", 0)));
            Assert.Throws<Exception>(() => ops.RegWordEx2(new HitVoiceEntry("鳥", "トリ", -1)));
            ops.DeleteWord("鳥");
            ops.Save();
        }
        Assert.Equal(4 * Tone + Pause, await Speak(synthesizer, "猫"));

        // UpdateDictionary replaces the whole entry set, so 猫 falls back to one Tone while 犬 gives
        // two.
        synthesizer.UpdateDictionary([new HitVoiceEntry("犬", "イヌ", 0)]);
        Assert.Equal(Tone + Pause, await Speak(synthesizer, "猫"));
        Assert.Equal(2 * Tone + Pause, await Speak(synthesizer, "犬"));
    }

    // H8
    [Fact]
    public void CatalogueListsTheModesVoicesWhoseFilesExist()
    {
        using var f = new VoiceFixture();
        // Deleting this file removes one voice: Use2 keeps only the first, Use10 keeps nine, and
        // the folder no longer counts as valid for Use2.
        File.Delete(Path.Combine(f.Engine, "hvm22k.dat"));

        Assert.Equal(["ツバキ", "ダイスケ", "ユウ", "アキラ", "リエ", "キョウコ", "ノゾミ", "ショウゾウ", "シンジ", "ケンタ"], HitVoiceV3Infos.AllVoiceNames());
        Assert.Equal(["ツバキ"], HitVoiceV3Infos.GetVoices(f.Engine, HitVoiceV3UseMode.Use2).Select(x => x.Name));
        Assert.Equal(9, HitVoiceV3Infos.GetVoices(f.Engine, HitVoiceV3UseMode.Use10).Count());
        Assert.Empty(HitVoiceV3Infos.GetVoices(f.Engine, HitVoiceV3UseMode.None));
        Assert.False(HitVoiceV3Files.IsValidDirectory(f.Engine, HitVoiceV3UseMode.Use2));
    }

    [Fact]
    public void OnlyAFileNamedHitVoiceDllOfVersion3Counts()
    {
        using var f = new VoiceFixture();
        var renamed = Path.Combine(f.Folder, "Other.dll");
        // The copy has identical bytes, so its name alone rejects it.
        File.Copy(f.Dll, renamed);

        Assert.True(HitVoiceV3Files.IsV3Dll(f.Dll));
        Assert.False(HitVoiceV3Files.IsV3Dll(renamed));
        Assert.False(HitVoiceV3Files.IsValidDll(null));
        // The dll is found in the engine subfolder below Folder; under None no voice folder
        // qualifies.
        Assert.Equal(f.Dll, HitVoiceV3Files.FindV3Dll(f.Folder));
        Assert.Null(HitVoiceV3Files.FindV3VoiceDir(f.Folder, HitVoiceV3UseMode.None));
    }

    // H9
    [Fact]
    public void ResultCodesThrowExceptTheToleratedOnes()
    {
        // Codes 0, 204 and 508 pass; 107 and the unknown 12345 throw.
        foreach (var code in new[] { 0, 204, 508 }) new HitVoiceResult(code).ThrowIfError();
        Assert.Throws<Exception>(() => new HitVoiceResult(107).ThrowIfError());
        Assert.Throws<Exception>(() => new HitVoiceResult(12345).ThrowIfError());
        Assert.True(new HitVoiceResult(509).Match(HitVoiceV3ErrorCode.HVERR_NOTFOUND));

        // HandleError tolerates 508 while 101 throws.
        var handler = new HitVoiceGlobalV3SynthesizerErrorHandler();
        Assert.True(handler.IsWaveEnd(new(204)));
        Assert.True(handler.IsExistWord(new(508)));
        Assert.True(handler.IsNotFound(new(509)));
        Assert.True(handler.IsGetOptionError(new(305)));
        Assert.False(handler.IsWaveEnd(new(0)));
        handler.HandleError(new(508));
        Assert.Throws<Exception>(() => handler.HandleError(new(101)));
    }
}
