using System;

public enum AppGameType
{
    Backgammon,
    King,
    Okey,
    Okey101
}

public static class AppGameTypeRouting
{
    /// <summary>
    /// Reads whatever string PlayerPrefs holds; an empty, unknown or out-of-range value falls back
    /// to Backgammon, the documented default.
    /// </summary>
    public static AppGameType Parse(string value)
    {
        if (Enum.TryParse(value, true, out AppGameType type) && Enum.IsDefined(typeof(AppGameType), type))
            return type;
        return AppGameType.Backgammon;
    }

    public static bool IsOkey(AppGameType type)
    {
        return type == AppGameType.Okey || type == AppGameType.Okey101;
    }
}
