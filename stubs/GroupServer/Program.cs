// Stands in for the game's group backend (a game server, not rebuilt here): only the paths the client
// calls under /api/groups/, in memory. Start: dotnet run --project stubs/GroupServer -- --urls http://127.0.0.1:5080
using System.Text;
using System.Text.Encodings.Web;

var builder = WebApplication.CreateBuilder(args);
// Turkish text must reach the client as-is, not as \u escapes.
builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping);
var app = builder.Build();

var groups = new List<Group>();
var gate = new object();

// The sign-in service isn't rebuilt, so any non-blank session token is accepted.
app.Use(async (ctx, next) =>
{
    if (string.IsNullOrWhiteSpace(ctx.Request.Headers["X-Session-Token"].ToString()))
    {
        await Text(401, "Oturum geçersiz.").ExecuteAsync(ctx);
        return;
    }
    await next();
});

var api = app.MapGroup("/api/groups");

api.MapGet("/my", (string playerId) =>
{
    if (!Guid.TryParse(playerId, out var player)) return BadId();
    lock (gate)
    {
        var mine = groups.Where(g => g.IsMember(player)).Select(g =>
        {
            int pending = g.Owner == player ? g.Requests.Count : 0;
            return new { id = g.Id.ToString(), name = g.Name, memberCount = g.Members.Count, activeChallengeCount = 0,
                activeMatchCount = 0, pendingApprovalCount = pending, notificationCount = pending };
        }).ToList();
        return Results.Json(new { groups = mine, totalNotificationCount = mine.Sum(g => g.notificationCount) });
    }
});

api.MapPost("/create", (Dictionary<string, string> b) =>
{
    if (!Guid.TryParse(b.GetValueOrDefault("ownerPlayerId"), out var owner)) return BadId();
    string name = b.GetValueOrDefault("groupName")?.Trim();
    if (string.IsNullOrEmpty(name)) return Text(400, "Grup adı boş olamaz.");
    lock (gate)
    {
        if (Find(name) != null) return Text(409, "Bu grup adı zaten kullanılıyor.");
        var g = new Group { Id = Guid.NewGuid(), Name = name, Owner = owner };
        g.Members.Add(new Member(owner, DateTime.UtcNow));
        groups.Add(g);
        return Results.Json(new { groupId = g.Id.ToString(), groupName = g.Name, ownerPlayerId = owner.ToString() });
    }
});

api.MapGet("/search", (string groupName) =>
{
    lock (gate)
    {
        var g = Find(groupName?.Trim());
        if (g == null) return Text(404, "Grup bulunamadı.");
        return Results.Json(new { groupId = g.Id.ToString(), groupName = g.Name, ownerPlayerId = g.Owner.ToString(),
            ownerDisplayName = DisplayName(g.Owner) });
    }
});

api.MapPost("/join", (Dictionary<string, string> b) =>
{
    if (!Guid.TryParse(b.GetValueOrDefault("playerId"), out var player)) return BadId();
    lock (gate)
    {
        var g = ById(b.GetValueOrDefault("groupId"));
        if (g == null) return NoGroup();
        if (g.IsMember(player)) return Text(409, "Zaten bu grubun üyesisiniz.");
        if (g.Requests.Any(r => r.PlayerId == player)) return Text(409, "Katılma isteğiniz zaten onay bekliyor.");
        g.Requests.Add(new JoinRequest(Guid.NewGuid(), player, DateTime.UtcNow));
        return Results.Json(new { groupId = g.Id.ToString(), groupName = g.Name, playerId = player.ToString(),
            displayName = DisplayName(player) });
    }
});

api.MapGet("/join-requests", (string groupId, string ownerPlayerId) =>
{
    if (!Guid.TryParse(ownerPlayerId, out var owner)) return BadId();
    lock (gate)
    {
        var g = ById(groupId);
        if (g == null) return NoGroup();
        if (g.Owner != owner) return NotOwner();
        return Results.Json(new { requests = Requests(g) });
    }
});

api.MapGet("/member-panel", (string groupId, string requestingPlayerId) =>
{
    if (!Guid.TryParse(requestingPlayerId, out var player)) return BadId();
    lock (gate)
    {
        var g = ById(groupId);
        if (g == null) return NoGroup();
        // The client strips the quotes of this bare JSON string before showing it.
        if (!g.IsMember(player)) return Text(403, "\"Bu grubun üyesi değilsiniz.\"");
        bool isOwner = g.Owner == player;
        var members = g.Members.OrderBy(m => m.JoinedAt).Select(m => new { playerId = m.PlayerId.ToString(),
            displayName = DisplayName(m.PlayerId), role = m.PlayerId == g.Owner ? "owner" : "member", joinedAt = Iso(m.JoinedAt) });
        return Results.Json(new { isOwner, deletePending = false, members, requests = isOwner ? Requests(g) : new() });
    }
});

api.MapPost("/approve-request", (Dictionary<string, string> b) => Decide(b, true));
api.MapPost("/reject-request", (Dictionary<string, string> b) => Decide(b, false));

api.MapPost("/delete", (Dictionary<string, string> b) =>
{
    if (!Guid.TryParse(b.GetValueOrDefault("ownerPlayerId"), out var owner)) return BadId();
    lock (gate)
    {
        var g = ById(b.GetValueOrDefault("groupId"));
        if (g == null) return NoGroup();
        if (g.Owner != owner) return Action(403, false, false, null, "Grubu yalnızca grup sahibi silebilir.");
        groups.Remove(g);
        return Action(200, true, true, null, "Grup silindi.");
    }
});

api.MapPost("/leave", (Dictionary<string, string> b) =>
{
    if (!Guid.TryParse(b.GetValueOrDefault("playerId"), out var player)) return BadId();
    lock (gate)
    {
        var g = ById(b.GetValueOrDefault("groupId"));
        if (g == null) return NoGroup();
        if (!g.IsMember(player)) return Action(400, false, false, null, "Bu grubun üyesi değilsiniz.");
        g.Members.RemoveAll(m => m.PlayerId == player);
        if (g.Members.Count == 0)
        {
            groups.Remove(g);
            return Action(200, true, true, null, "Gruptan ayrıldınız, grup silindi.");
        }
        string newOwnerName = null;
        if (g.Owner == player)
        {
            // Ownership passes to whoever has been in the group longest.
            g.Owner = g.Members.OrderBy(m => m.JoinedAt).First().PlayerId;
            newOwnerName = DisplayName(g.Owner);
        }
        return Action(200, true, false, newOwnerName, null);
    }
});

api.MapPost("/remove-member", (Dictionary<string, string> b) =>
{
    if (!Guid.TryParse(b.GetValueOrDefault("ownerPlayerId"), out var owner)
        || !Guid.TryParse(b.GetValueOrDefault("memberPlayerId"), out var member)) return BadId();
    lock (gate)
    {
        var g = ById(b.GetValueOrDefault("groupId"));
        if (g == null) return NoGroup();
        if (g.Owner != owner) return NotOwner();
        if (member == g.Owner) return Text(400, "Grup sahibi gruptan çıkarılamaz.");
        if (g.Members.RemoveAll(m => m.PlayerId == member) == 0) return Text(404, "Üye bulunamadı.");
        return Text(200, "\"Üye çıkarıldı.\"");
    }
});

// renew=false hands back the group's current link (made on first use); renew=true replaces it.
api.MapGet("/invite-link", (string groupId, bool? renew) =>
{
    lock (gate)
    {
        var g = ById(groupId);
        if (g == null) return NoGroup();
        if (g.Code == null || renew == true) g.Code = Guid.NewGuid().ToString("N")[..10];
        return Results.Json(new { groupId = g.Id.ToString(), groupName = g.Name, url = "https://www.gameserver.example/join/" + g.Code });
    }
});

app.Run();

IResult Decide(Dictionary<string, string> b, bool approve)
{
    if (!Guid.TryParse(b.GetValueOrDefault("requestId"), out var id)
        || !Guid.TryParse(b.GetValueOrDefault("ownerPlayerId"), out var owner)) return BadId();
    lock (gate)
    {
        var g = groups.FirstOrDefault(x => x.Requests.Any(r => r.Id == id));
        if (g == null) return Text(404, "Katılma isteği bulunamadı.");
        if (g.Owner != owner) return NotOwner();
        var request = g.Requests.First(r => r.Id == id);
        g.Requests.Remove(request);
        if (approve) g.Members.Add(new Member(request.PlayerId, DateTime.UtcNow));
        return Text(200, approve ? "\"İstek onaylandı.\"" : "\"İstek reddedildi.\"");
    }
}

Group Find(string name) => groups.FirstOrDefault(g => string.Equals(g.Name, name, StringComparison.OrdinalIgnoreCase));
Group ById(string id) => Guid.TryParse(id, out var g) ? groups.FirstOrDefault(x => x.Id == g) : null;
List<object> Requests(Group g) => g.Requests.Select(r => (object)new { requestId = r.Id.ToString(),
    playerId = r.PlayerId.ToString(), displayName = DisplayName(r.PlayerId), createdAt = Iso(r.CreatedAt) }).ToList();

static string DisplayName(Guid player) => "Oyuncu " + player.ToString("N")[..4].ToUpperInvariant();
static string Iso(DateTime t) => t.ToString("o");
static IResult Text(int status, string text) => Results.Text(text, "text/plain; charset=utf-8", Encoding.UTF8, status);
static IResult BadId() => Text(400, "Geçersiz kimlik.");
static IResult NoGroup() => Text(404, "Grup bulunamadı.");
static IResult NotOwner() => Text(403, "Bu işlem için yetkiniz yok.");
static IResult Action(int status, bool success, bool groupDeleted, string newOwnerName, string message) =>
    Results.Json(new { success, groupDeleted, newOwnerName, message }, statusCode: status);

class Group
{
    public Guid Id, Owner;
    public string Name, Code;
    public List<Member> Members = new();
    public List<JoinRequest> Requests = new();
    public bool IsMember(Guid player) => Members.Any(m => m.PlayerId == player);
}

record Member(Guid PlayerId, DateTime JoinedAt);
record JoinRequest(Guid Id, Guid PlayerId, DateTime CreatedAt);
