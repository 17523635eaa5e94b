using System.IO;
using UnityEngine;

/// <summary>Each test starts from a fresh engine world with its own empty PlayerPrefs.</summary>
public abstract class WorldTest
{
    protected WorldTest()
    {
        Host.PlayerPrefsPath = Path.Combine(Path.GetTempPath(), "game-tests-prefs.json");
        Host.Reset();
        PlayerPrefs.DeleteAll();
    }
}
