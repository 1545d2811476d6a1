using Cydevex.Extensions.Location;
using Cydevex.Extensions.Options;

namespace Cydevex.Voices.HitVoice.Setting;

/// <summary>
/// Where the v3 engine library and its voice folder are.
/// </summary>
public sealed record HitVoiceV3EngineConfig : OptionsRecordBase
{
    public SpecialPath V3DllPath { get; set; } = new(SpecialPath.Current, Path.Combine("HitVoice", "HitVoice.dll"));
    public SpecialPath V3VoicePath { get; set; } = new(SpecialPath.Current, "HitVoice");
}

public sealed class HitVoiceV3EngineConfigOwner(JsonSettingRegistry settingRegistry) : OptionsOwner<HitVoiceV3EngineConfig>(settingRegistry);
