namespace Cydevex.Voices.HitVoice.Dictionary;

/// <summary>
/// The engine's user dictionary file in its data folder.
/// </summary>
public static class HitVoiceUserDicFile
{
    public const string FileName = "userdic.txt";

    public static void CreateIfNotExists(string dataFolderPath)
    {
        var path = Path.Combine(dataFolderPath, FileName);
        if (!File.Exists(path)) File.WriteAllText(path, "");
    }
}
