namespace Cydevex.Extensions.BaseLibrary;

/// <summary>
/// The program's folder and the user's local and roaming application data folders.
/// </summary>
public static class Directories
{
    public static string App => AppContext.BaseDirectory;

    public static string UserAppLocal => Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify);

    public static string UserAppRoaming => Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.DoNotVerify);
}
