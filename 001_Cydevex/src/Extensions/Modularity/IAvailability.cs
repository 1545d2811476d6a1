namespace Cydevex.Extensions.Modularity;

/// <summary>
/// Marks a part whose functions may be switched on or off, as by a licence.
/// </summary>
public interface IAvailability;
