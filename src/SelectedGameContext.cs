/*
 * Stores the player's chosen game in PlayerPrefs and maps it to scene names for the menu, lobby
 * and groups screens. Select writes the choice, and each property rereads it, falling back to
 * Backgammon when nothing is stored.
 */
using UnityEngine;

public static class SelectedGameContext
{
    private const string PreferenceKey = "SelectedGameType";

    public static AppGameType Current
    {
        get
        {
            return AppGameTypeRouting.Parse(PlayerPrefs.GetString(PreferenceKey, AppGameType.Backgammon.ToString()));
        }
    }

    private static bool IsOkey
    {
        get { return AppGameTypeRouting.IsOkey(Current); }
    }

    public static string MainMenuScene
    {
        get
        {
            // Okey types go to GameSelection, King to KingMainMenu, and every other type,
            // including the Backgammon default, goes to MainMenu.
            return IsOkey ? "GameSelection" : Current == AppGameType.King ? "KingMainMenu" : "MainMenu";
        }
    }

    public static string GroupLobbyScene
    {
        get
        {
            return IsOkey ? "OkeyLobby" : Current == AppGameType.King ? "KingLobby" : "GroupLobby";
        }
    }

    public static string MyGroupsScene
    {
        // Okey and King share the KingMyGroups scene.
        get { return IsOkey || Current == AppGameType.King ? "KingMyGroups" : "MyGroups"; }
    }

    public static void Select(AppGameType gameType)
    {
        PlayerPrefs.SetString(PreferenceKey, gameType.ToString());
        // Save writes to storage at once instead of waiting for the app to quit.
        PlayerPrefs.Save();
    }
}
