namespace Core.LibV2;

public static class DataHelper
{
    /// <summary>
    /// Whitespace-only strings count as present; only null and "" are empty.
    /// </summary>
    public static bool IsNullOrEmpty(string value)
    {
        return string.IsNullOrEmpty(value);
    }
}
