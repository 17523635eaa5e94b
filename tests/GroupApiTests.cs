using System;
using System.Collections;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using UnityEngine;
using Xunit;

/// <summary>The stand-in group backend, started in this process once per test run on a free loopback port.</summary>
public static class GroupBackend
{
    private static readonly Lazy<string> Address = new Lazy<string>(Start);

    public static void Map() => GroupsJob.MapBackend(Address.Value);

    private static string Start()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        string url = "http://127.0.0.1:" + port;
        MethodInfo main = Assembly.Load("GroupServer").EntryPoint;
        string[] args = { "--urls", url, "--Logging:LogLevel:Default=Warning" };
        new Thread(() => main.Invoke(null, new object[] { args })) { IsBackground = true }.Start();
        for (int i = 0; i < 300; i++)
        {
            try
            {
                using var client = new TcpClient("127.0.0.1", port);
                return url;
            }
            catch (SocketException)
            {
                Thread.Sleep(100);
            }
        }
        throw new TimeoutException("the group backend didn't start on " + url);
    }
}

/// <summary>An owner and a player signed in against the stand-in backend.</summary>
public abstract class GroupTest : WorldTest
{
    protected readonly Guid Owner = Guid.NewGuid(), Player = Guid.NewGuid();
    protected readonly string Name = "Grup " + Guid.NewGuid().ToString("N").Substring(0, 8);

    protected GroupTest()
    {
        GroupBackend.Map();
        GroupsJob.Become(Owner);
        new GameObject("GroupApi").AddComponent<GroupApi>();
    }

    protected static GroupApi Api => GroupApi.Instance;

    protected Guid CreateGroup()
    {
        GroupDto created = null;
        GroupsJob.Call(Api.CreateGroup(Owner, Name, (ok, error, group) => created = group));
        return Guid.Parse(created.id);
    }

    protected JoinRequestDto[] Requests(Guid group)
    {
        JoinRequestListResponse list = null;
        GroupsJob.Call(Api.GetJoinRequests(group, Owner, (response, forbidden) => list = response));
        return list.requests;
    }

    protected void AddPlayer(Guid group)
    {
        GroupsJob.Call(Api.JoinGroup(group, Player, null));
        GroupsJob.Call(Api.ApproveJoinRequest(Guid.Parse(Requests(group)[0].requestId), Owner, null));
    }
}

public class GroupApiTests : GroupTest
{
    [Fact]
    public void GroupIsCreatedFoundJoinedAndRead()
    {
        GroupDto created = null;
        GroupsJob.Call(Api.CreateGroup(Owner, Name, (ok, error, group) => created = group));
        Assert.Equal((Name, 1), (created.name, created.memberCount));
        Guid id = Guid.Parse(created.id);

        SearchGroupResponse found = null;
        GroupsJob.Call(Api.SearchGroup(Name, (ok, error, response) => found = response));
        Assert.Equal((created.id, Owner.ToString()), (found.groupId, found.ownerPlayerId));

        GroupDto joined = null;
        GroupsJob.Call(Api.JoinGroup(id, Player, (ok, error, group) => joined = group));
        Assert.Equal(Name, joined.name);
        Assert.Equal(Player.ToString(), Requests(id)[0].playerId);
        bool forbidden = false;
        GroupsJob.Call(Api.GetJoinRequests(id, Player, (response, refused) => forbidden = response == null && refused));
        Assert.True(forbidden);

        bool approved = false;
        GroupsJob.Call(Api.ApproveJoinRequest(Guid.Parse(Requests(id)[0].requestId), Owner, (ok, message) => approved = ok));
        Assert.True(approved);
        GroupListResponse mine = null;
        GroupsJob.Call(Api.GetMyGroups(Player, response => mine = response));
        Assert.Equal((created.id, 2), (mine.groups[0].id, mine.groups[0].memberCount));
        GroupMemberPanelResponse panel = null;
        string panelError = null;
        GroupsJob.Call(Api.GetMemberPanel(id, Player, (response, error) => (panel, panelError) = (response, error)));
        Assert.Equal((false, 2, ""), (panel.isOwner, panel.members.Length, panelError));
    }

    [Fact]
    public void RequestIsRejectedMemberRemovedOrLeavesAndTheGroupDeleted()
    {
        Guid id = CreateGroup();
        GroupsJob.Call(Api.JoinGroup(id, Player, null));
        bool rejected = false;
        GroupsJob.Call(Api.RejectJoinRequest(Guid.Parse(Requests(id)[0].requestId), Owner, (ok, message) => rejected = ok));
        Assert.True(rejected);
        Assert.Empty(Requests(id));

        AddPlayer(id);
        (bool, string) removed = default;
        GroupsJob.Call(Api.RemoveMember(id, Owner, Player, (ok, message) => removed = (ok, message)));
        Assert.Equal((true, "Üye çıkarıldı."), removed);

        AddPlayer(id);
        GroupActionResponse left = null;
        GroupsJob.Call(Api.LeaveGroup(id, Player, (response, error) => left = response));
        Assert.False(left.groupDeleted);
        (GroupActionResponse, string) deleted = default;
        GroupsJob.Call(Api.DeleteGroup(id, Owner, (response, error) => deleted = (response, error)));
        Assert.True(deleted.Item1.groupDeleted);
        Assert.Null(deleted.Item2);
    }

    [Fact]
    public void FailuresReachTheCallerAsTheirKindIsReported()
    {
        Guid id = CreateGroup();
        Guid none = Guid.NewGuid();
        var cases = new (Func<Action<string>, IEnumerator> call, string expected)[]
        {
            // Body text as it came.
            (e => Api.CreateGroup(Player, Name, (ok, m, g) => e(ok || g != null ? "ok" : m)), "Bu grup adı zaten kullanılıyor."),
            (e => Api.SearchGroup("yok " + Name, (ok, m, r) => e(ok || r != null ? "ok" : m)), "Grup bulunamadı."),
            (e => Api.JoinGroup(id, Owner, (ok, m, g) => e(ok || g != null ? "ok" : m)), "Zaten bu grubun üyesisiniz."),
            (e => Api.ApproveJoinRequest(none, Owner, (ok, m) => e(ok ? "ok" : m)), "Katılma isteği bulunamadı."),
            (e => Api.RejectJoinRequest(none, Owner, (ok, m) => e(ok ? "ok" : m)), "Katılma isteği bulunamadı."),
            (e => Api.RemoveMember(id, Owner, Owner, (ok, m) => e(ok ? "ok" : m)), "Grup sahibi gruptan çıkarılamaz."),
            // A bare JSON string loses its quotes; a refusal other than 403 isn't flagged forbidden.
            (e => Api.GetMemberPanel(id, Player, (r, m) => e(r != null ? "ok" : m)), "Bu grubun üyesi değilsiniz."),
            (e => Api.GetJoinRequests(none, Owner, (r, forbidden) => e(r == null && !forbidden ? "null" : "ok")), "null"),
            // success=false carries its message; a plain-text body is kept as text.
            (e => Api.DeleteGroup(id, Player, (r, m) => e(r != null ? "ok" : m)), "Grubu yalnızca grup sahibi silebilir."),
            (e => Api.LeaveGroup(none, Player, (r, m) => e(r != null ? "ok" : m)), "Grup bulunamadı."),
        };
        foreach (var (call, expected) in cases)
        {
            string got = null;
            GroupsJob.Call(call(m => got = m));
            Assert.Equal(expected, got);
        }

        // With the backend out of reach there is no body at all.
        Host.HostMap.Clear();
        GroupListResponse mine = new GroupListResponse();
        GroupsJob.Call(Api.GetMyGroups(Owner, response => mine = response));
        Assert.Null(mine);
        string actionError = null;
        GroupsJob.Call(Api.LeaveGroup(id, Owner, (response, error) => actionError = error));
        Assert.Equal("İşlem tamamlanamadı.", actionError);
    }
}
