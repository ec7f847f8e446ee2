namespace Core.LibV2;

public static class GConfig
{
    /// <summary>
    /// The web app's start page, set by whoever starts the app.
    /// </summary>
    public static string BaseUrl { get; set; }

    public static FileSave FileSave { get; } = new FileSave();

    public static AppBaseSetting AppBaseSetting { get; } = new AppBaseSetting();
}

public class AppBaseSetting
{
    public bool IsDebug { get; set; }
}
