/*
 * Holds the speech settings that a synthesis reads, as a record of engine parameters with
 * defaults: speed, pitch and volume at 100, a 300 ms end pause and Fast at 1.0. An owner class
 * binds the record to the JSON setting registry it is given.
 */
using Cydevex.Extensions.Options;

namespace Cydevex.Voices.HitVoice.Setting;

/// <summary>
/// How the engine speaks. EndPause is milliseconds of silence after a phrase; Fast above 1.0
/// shortens the speech after synthesis.
/// </summary>
public sealed record HitVoiceSetting : OptionsRecordBase
{
    public int V3Kind { get; set; }
    public int FixedSpeed { get; set; } = 100;
    public int Pitch { get; set; } = 100;
    public int Volume { get; set; } = 100;
    public int Intonation { get; set; }
    public int Effect { get; set; }
    public int Emotion { get; set; }
    /// <summary>
    /// At the engine's 22050 Hz, the default 300 ms comes to 22050 * 300 / 1000 = 6615 samples.
    /// </summary>
    public int EndPause { get; set; } = 300;
    public int Filter { get; set; }
    public int Nasal { get; set; }
    public int Unvoice { get; set; }
    public int ReadSign { get; set; }
    public int ReadTime { get; set; }
    public int ReadDate { get; set; }
    public int ReadTel { get; set; }
    public int ReadMDate { get; set; }
    public int ReadDay { get; set; }
    public int ReadAlpha { get; set; }
    public int ReadNum { get; set; }
    public int Delimiter { get; set; }
    public int Format { get; set; }
    public float Fast { get; set; } = 1.0f;
    public bool TrimTailIfNonEolSymbol { get; set; }
}

public sealed class HitVoiceSettingOwner(JsonSettingRegistry settingRegistry) : OptionsOwner<HitVoiceSetting>(settingRegistry);
