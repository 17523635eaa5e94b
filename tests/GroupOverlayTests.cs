using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class GroupOverlayTests : GroupTest
{
    public GroupOverlayTests()
    {
        GroupsJob.RegisterScenes();
        Host.LoadScene("GroupLobby");
        Host.RunFrames(1);
    }

    private static void Tap(string button)
    {
        Assert.True(Host.Tap(Host.FindButton(button)), button);
        Host.RunFrames(3);
    }

    private static string Text(string name) => GameObject.Find(name).GetComponent<TMP_Text>().text;

    private static string[] Rows() => GameObject.Find("Rows").GetComponentsInChildren<TMP_Text>()
        .Where(t => t.name == "PlayerNameText").Select(t => t.text).ToArray();

    private static string Shown(Guid player) => "Oyuncu " + player.ToString("N").Substring(0, 4).ToUpperInvariant();

    [Fact]
    public void OwnerAcceptsRemovesAndDeletesAndTheReloadedLobbyHasNoGroup()
    {
        Guid id = CreateGroup();
        GroupsJob.Call(Api.JoinGroup(id, Player, null));
        PlayerPrefs.SetString("SelectedGroupId", id.ToString());
        Tap("GroupManagementButton");
        Assert.Equal("GRUP ÜYELERİ • 1 BEKLEYEN İSTEK", Text("Title"));
        Assert.Equal(new[] { Shown(Player) + " • KATILMA İSTEĞİ", Shown(Owner) + " • GRUP SAHİBİ" }, Rows());

        Tap("KABULButton");
        Assert.Equal(new[] { Shown(Owner) + " • GRUP SAHİBİ", Shown(Player) }, Rows());
        Tap("InviteLinkButton");
        Assert.Equal("PANOYA KOPYALANDI", Host.FindButton("InviteLinkButton").GetComponentInChildren<TMP_Text>().text);
        Assert.Contains("https://www.gameserver.example/join/", GUIUtility.systemCopyBuffer);

        // ÇIKAR tapped while the leave prompt is up must remove the member, not leave the group.
        Tap("LeaveGroupButton");
        Tap("ÇIKARButton");
        Assert.Equal(Shown(Player) + " gruptan çıkarılsın mı?", Text("Message"));
        Tap("ConfirmRemoveButton");
        Assert.Equal(new[] { Shown(Owner) + " • GRUP SAHİBİ" }, Rows());

        // A request sent while the panel is open shows at the next 5-second refresh.
        GroupsJob.Call(Api.JoinGroup(id, Player, null));
        Host.RunSeconds(4.5f);
        Assert.Equal("GRUP ÜYELERİ", Text("Title"));
        Host.RunSeconds(0.5f);
        Assert.Equal("GRUP ÜYELERİ • 1 BEKLEYEN İSTEK", Text("Title"));

        Tap("DeleteGroupButton");
        Tap("ConfirmRemoveButton");
        Assert.Equal("Grup silindi.", Text("Message"));
        Host.RunSeconds(2.5f);
        Assert.False(PlayerPrefs.HasKey("SelectedGroupId"));
        Tap("GroupManagementButton");
        Assert.Equal("GRUP ÜYELERİ • BİLGİ ALINAMADI", Text("Title"));
    }

    [Fact]
    public void ManagementViewBuildsNoOpenButton()
    {
        GroupNavigationContext.IsManagement = true;
        try
        {
            SceneManager.LoadScene("GroupLobby");
            Host.RunFrames(2);
            Assert.Null(GameObject.Find("GroupManagementButton"));
            Assert.NotNull(UnityEngine.Object.FindAnyObjectByType<GroupManagementOverlay>());
        }
        finally
        {
            GroupNavigationContext.IsManagement = false;
        }
    }
}
