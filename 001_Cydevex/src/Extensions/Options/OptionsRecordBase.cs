namespace Cydevex.Extensions.Options;

/// <summary>
/// The base of every settings record kept in a JsonSettingRegistry.
/// </summary>
public abstract record OptionsRecordBase;
