/*
 * Walks one group from creation to deletion through GroupApi and the GroupManagementOverlay on a
 * registered "GroupLobby" scene. Between steps it switches the current player by rewriting the
 * PlayerId and session-token preferences. Backend calls are coroutines that Call pumps until they
 * end. UI steps tap buttons by name and then dump the panel or canvas. Each step relies on the
 * group state the backend kept from the step before, so the order of Run cannot be shuffled.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The `groups` job: three players go through a group's life against the stand-in backend
/// (stubs/GroupServer, started first), through GroupApi and the members-and-requests overlay.
/// </summary>
public static class GroupsJob
{
    /// <summary>
    /// New random ids on every run keep players from earlier runs on the same backend out of this
    /// one.
    /// </summary>
    private static readonly Guid Owner = Guid.NewGuid(), Player = Guid.NewGuid(), Third = Guid.NewGuid();

    /// <summary>The lobby as its scene file holds it: a canvas the overlay is attached to.</summary>
    public static void RegisterScenes()
    {
        Host.RegisterScene("GroupLobby", () =>
        {
            RectTransform canvas = Ui.Canvas();
            Ui.Label("LobbyTitle", Ui.Rect("Header", canvas, new Vector2(0f, -60f), new Vector2(800f, 100f), 0.5f, 1f), "GRUP LOBİSİ", Color.white);
            GroupManagementOverlay.Attach(canvas);
        });
    }

    /// <summary>Points the game's backend hosts at the stand-in backend.</summary>
    public static void MapBackend(string address)
    {
        Host.HostMap["www.game-backend.example"] = address;
        Host.HostMap["www.gameserver.example"] = address;
    }

    /// <summary>Makes the player the current one, as signing in leaves the preferences.</summary>
    public static void Become(Guid player)
    {
        PlayerPrefs.SetString("PlayerId", player.ToString());
        // The token is built from the player id in "N" format (32 hex digits, no hyphens), so each
        // player gets its own token, and the same id always gives the same token.
        PlayerPrefs.SetString("AccountSessionToken", "session-" + player.ToString("N"));
    }

    public static int Run(string[] args)
    {
        Host.Reset();
        // GROUP_SERVER overrides the default local address; whichever is used also appears in the
        // failure message below.
        string backend = Environment.GetEnvironmentVariable("GROUP_SERVER") ?? "http://127.0.0.1:5080";
        MapBackend(backend);
        RegisterScenes();
        Become(Owner);
        // Clearing a group left selected by an earlier run makes the first lobby open with no
        // group.
        PlayerPrefs.DeleteKey("SelectedGroupId");
        Host.LoadScene("GroupLobby");
        Host.RunFrames(1);

        // A four-character suffix taken from a new Guid keeps the name unique across runs, so
        // SearchGroup below finds this group rather than an older one with the same base name.
        string name = "Tavla Dostları " + Guid.NewGuid().ToString("N").Substring(0, 4).ToUpperInvariant();
        GroupDto group = null;
        string error = null;
        Call(GroupApi.Instance.CreateGroup(Owner, name, (ok, e, g) => { group = g; error = e; }));
        // The callback copies whatever group it is given, so a null group means the create failed.
        // Every later step needs the group id, so the run stops here with exit code 1 and a hint
        // on starting the backend.
        if (group == null)
        {
            Console.WriteLine($"creating the group failed: \"{error}\"; is the backend running at {backend}?");
            Console.WriteLine("start it: dotnet run --project stubs/GroupServer -- --urls http://127.0.0.1:5080");
            return 1;
        }
        Console.WriteLine($"owner created \"{group.name}\"");

        Become(Player);
        Call(GroupApi.Instance.SearchGroup(name, (ok, e, found) => Console.WriteLine($"player found \"{found.groupName}\" of {found.ownerDisplayName}")));
        Call(GroupApi.Instance.JoinGroup(Guid.Parse(group.id), Player, (ok, e, g) => Console.WriteLine("player asked to join")));

        Become(Owner);
        // Selecting the group before reloading the lobby opens the overlay on it; the panel is
        // then shown directly rather than through the open button.
        PlayerPrefs.SetString("SelectedGroupId", group.id);
        SceneManager.LoadScene("GroupLobby");
        Host.RunFrames(1);
        UnityEngine.Object.FindAnyObjectByType<GroupManagementOverlay>().Show();
        Print("owner's lobby, panel opened: the request above the members");

        Tap("KABULButton", "KABUL: the player is a member");
        Tap("ÇIKARButton", "ÇIKAR asks first");
        Tap("ConfirmRemoveButton", "EVET: the player is removed");

        Become(Player);
        // The callback is null because only the join's effect on the backend matters here.
        Call(GroupApi.Instance.JoinGroup(Guid.Parse(group.id), Player, null));
        Become(Third);
        Call(GroupApi.Instance.JoinGroup(Guid.Parse(group.id), Third, null));
        Become(Owner);
        // Both requests were sent after the panel loaded, so this dump still lacks them; the
        // 5-second wait below lets the panel fetch them.
        Print("two requests sent while the panel is open: not shown yet");
        Host.RunSeconds(5f);
        Print("after the 5-second refresh");
        // The same button name is tapped twice: once the first request is accepted, the next
        // request's KABUL button is the one found.
        Tap("KABULButton", "KABUL");
        Tap("KABULButton", "KABUL: both are members");

        Tap("InviteLinkButton", "invite link");
        // The invite link is read back from the system clipboard after the tap.
        Console.WriteLine("clipboard: " + GUIUtility.systemCopyBuffer);

        Open(Third, group.id, "third player's lobby: a member sees the members and the leave button");
        Tap("LeaveGroupButton", "GRUPTAN AYRIL asks first");
        Tap("ConfirmRemoveButton", "EVET: left");
        Host.RunSeconds(2.5f);
        Print("2.5 s later the lobby reloads with no group selected");

        Open(Owner, group.id, "owner's lobby again");
        Tap("LeaveGroupButton", "the owner's GRUPTAN AYRIL: ownership will pass on");
        Tap("ConfirmRemoveButton", "EVET: the owner left");
        Host.RunSeconds(2.5f);

        // With Third and the owner gone, Player is the only member left, so Player is the one who
        // can delete the group.
        Open(Player, group.id, "player's lobby: the player owns the group now");
        Tap("DeleteGroupButton", "GRUBU SİL asks first");
        Tap("ConfirmRemoveButton", "EVET: deleted");
        Host.RunSeconds(2.5f);
        UnityEngine.Object.FindAnyObjectByType<GroupManagementOverlay>().Show();
        Print("2.5 s later the lobby has reloaded with no group selected; panel opened");

        // The flag is set just for this load and cleared afterwards, so any later lobby load in
        // the same process gets the normal view.
        GroupNavigationContext.IsManagement = true;
        SceneManager.LoadScene("GroupLobby");
        Host.RunFrames(2);
        Print("management view: no open button");
        GroupNavigationContext.IsManagement = false;
        return 0;
    }

    /// <summary>Runs a GroupApi call to its end.</summary>
    public static void Call(IEnumerator routine)
    {
        // Call blocks its caller: Then runs the routine and then sets the flag, and RunUntil keeps
        // the host going until the flag is set. The wrapper is started on GroupApi.Instance, so it
        // runs on that object.
        bool finished = false;
        GroupApi.Instance.StartCoroutine(Then(routine, () => finished = true));
        Host.RunUntil(() => finished);
    }

    private static IEnumerator Then(IEnumerator routine, Action end)
    {
        // Yielding an IEnumerator from a coroutine runs it as a nested coroutine, and end() runs
        // only after it has finished.
        yield return routine;
        end();
    }

    /// <summary>The player opens the group's lobby and its panel through the open button.</summary>
    private static void Open(Guid player, string groupId, string title)
    {
        Become(player);
        PlayerPrefs.SetString("SelectedGroupId", groupId);
        SceneManager.LoadScene("GroupLobby");
        // One frame loads the scene, the next starts the overlay, which builds the open button.
        Host.RunFrames(2);
        Tap("GroupManagementButton", title);
    }

    private static void Tap(string button, string title)
    {
        // A button that is missing or does not accept the tap throws, so the run stops at the
        // failed step instead of printing a dump that looks plausible.
        if (!Host.Tap(Host.FindButton(button))) throw new InvalidOperationException(button + " is not on screen");
        Print(title);
    }

    /// <summary>Prints the open panel, else the lobby's canvas, once the answer is in and the rows are laid out.</summary>
    private static void Print(string title)
    {
        // The panel is looked up by name after the frames. When it is closed or has not been
        // built, the whole canvas is dumped instead.
        Host.RunFrames(3);
        GameObject panel = GameObject.Find("GroupManagementPanel");
        Console.WriteLine($"== {title}");
        Console.Write(Host.Dump(panel != null ? panel.transform : GameObject.Find("Canvas").transform));
    }
}
