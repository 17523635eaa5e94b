using UnityEngine;
using Xunit;

public class GameTests : WorldTest
{
    [Theory]
    [InlineData(AppGameType.Backgammon, "MainMenu", "GroupLobby", "MyGroups")]
    [InlineData(AppGameType.King, "KingMainMenu", "KingLobby", "KingMyGroups")]
    [InlineData(AppGameType.Okey, "GameSelection", "OkeyLobby", "KingMyGroups")]
    [InlineData(AppGameType.Okey101, "GameSelection", "OkeyLobby", "KingMyGroups")]
    public void ChosenGameRoutesToItsScenes(AppGameType type, string mainMenu, string lobby, string myGroups)
    {
        SelectedGameContext.Select(type);
        Host.Reset();

        Assert.Equal(type, SelectedGameContext.Current);
        Assert.Equal(mainMenu, SelectedGameContext.MainMenuScene);
        Assert.Equal(lobby, SelectedGameContext.GroupLobbyScene);
        Assert.Equal(myGroups, SelectedGameContext.MyGroupsScene);
    }

    [Theory]
    [InlineData("Satranç")]
    [InlineData("7")]
    public void StoredUnknownGameReadsAsBackgammon(string stored)
    {
        PlayerPrefs.SetString("SelectedGameType", stored);

        Assert.Equal(AppGameType.Backgammon, SelectedGameContext.Current);
    }
}
