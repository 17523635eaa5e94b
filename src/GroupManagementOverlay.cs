/*
 * Builds at runtime an open button and a canvas overlay that lists a group's join requests and
 * members, and lets the viewer approve or reject requests, remove members, leave the group or
 * delete it. Start creates the UI under the nearest parent Canvas. Open shows it, loads the member
 * panel through GroupApi, and reloads it every five seconds while it stays visible. Each response
 * is reduced to a content signature, so the rows are rebuilt only when something changed. One
 * shared confirmation dialog serves removal, leaving and deleting; pendingRemoval versus
 * pendingConfirmAction picks the branch, and removalInProgress blocks repeat taps while a call
 * runs.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Sahnede gorunen "Uyeler ve Istekler" butonu ile grup uyeleri/katilma istekleri paneli.
/// Ogeler runtime'da kurulur — yeni prefab/UI duzenlemesi gerekmez.
/// 
/// Kullanim:
///   var go = new GameObject("GroupManagementOverlay");
///   go.AddComponent<GroupManagementOverlay>();
/// </summary>
public sealed class GroupManagementOverlay : MonoBehaviour
{
    /// <summary>
    /// Returns the overlay already on host or adds one, so calling it twice never builds a second
    /// button or panel; a null host yields null.
    /// </summary>
    public static GroupManagementOverlay Attach(Transform host)
    {
        if (host == null) return null;
        var overlay = host.GetComponent<GroupManagementOverlay>();
        return overlay != null ? overlay : host.gameObject.AddComponent<GroupManagementOverlay>();
    }

    /// <summary>
    /// Full-screen dimmer root; it stays null when no parent Canvas exists, and Show, Open and
    /// RefreshWhileOpen all check for that.
    /// </summary>
    private GameObject overlay;
    /// <summary>
    /// Parent of the rebuilt rows, used as the content of the scroll view.
    /// </summary>
    private Transform rowsContent;
    private TMP_Text titleText;
    /// <summary>
    /// Handle of the running RefreshWhileOpen loop; null means no loop runs, which lets Open start
    /// exactly one.
    /// </summary>
    private Coroutine refreshRoutine;
    /// <summary>
    /// Set by Show when it is called before Start has built the panel; Start reads it once.
    /// </summary>
    private bool openWhenReady;

    // Gruptan uye cikarma onayi
    private GameObject removalConfirmation;
    private TMP_Text removalConfirmationText;
    /// <summary>
    /// Member that EVET will remove; it is cleared whenever the dialog is reused for leave or
    /// delete.
    /// </summary>
    private GroupMemberDto pendingRemoval;
    /// <summary>
    /// True while a remove, leave or delete call is in flight, and EVET ignores taps while it is
    /// set; after a successful leave or delete it stays set until the scene reloads.
    /// </summary>
    private bool removalInProgress;
    /// <summary>
    /// Signature of the rows now shown; clearing it forces the next response to rebuild.
    /// </summary>
    private string lastContentSignature = string.Empty;

    private static readonly Color RowDark = new Color(0.085f, 0.085f, 0.085f, 1f);
    private static readonly Color Gold = new Color(0.76f, 0.58f, 0.27f, 1f);
    private static readonly Color TitleCream = new Color(0.96f, 0.90f, 0.76f, 1f);
    private static readonly Color GoldTint = new Color(0.98f, 0.82f, 0.48f, 1f);
    private static readonly Color AcceptTint = new Color(0.62f, 0.95f, 0.66f, 1f);
    private static readonly Color DangerTint = new Color(1f, 0.56f, 0.50f, 1f);

    // Paylasilan gri tema dokulari.
    private static Sprite grayButton, grayPanel, grayRow;
    /// <summary>
    /// Lazily loaded and cached in static fields shared by all instances; a failed load leaves the
    /// field null, so the load is tried again on the next access.
    /// </summary>
    private static Sprite GrayButton { get { return grayButton != null ? grayButton : grayButton = LoadThemeSprite("GameSelectionTheme/button_gray", 0f); } }
    private static Sprite GrayRow { get { return grayRow != null ? grayRow : grayRow = LoadThemeSprite("GameSelectionTheme/button_gray", 200f); } }
    private static Sprite GrayPanel { get { return grayPanel != null ? grayPanel : grayPanel = LoadThemeSprite("GameSelectionTheme/panel_gray", 150f); } }

    /// <summary>
    /// Turns a Resources texture into a centre-pivot sprite at 100 pixels per unit with an equal
    /// border of border pixels on all four sides, which sliced images keep as the fixed frame. When
    /// no texture is found at path, a Sprite asset at the same path is tried instead, and that
    /// sprite keeps its own border settings.
    /// </summary>
    private static Sprite LoadThemeSprite(string path, float border)
    {
        var texture = Resources.Load<Texture2D>(path);
        if (texture == null) return Resources.Load<Sprite>(path);
        var sprite = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height),
            new Vector2(0.5f, 0.5f), 100f, 0, SpriteMeshType.FullRect,
            new Vector4(border, border, border, border));
        // Names the sprite after the file, e.g. "GroupManagement_panel_gray".
        sprite.name = "GroupManagement_" + System.IO.Path.GetFileName(path);
        return sprite;
    }

    /// <summary>
    /// Applies the gray panel sprite as a sliced image, or falls back to a near-black fill with a
    /// gold outline when the sprite cannot be loaded.
    /// </summary>
    private static void StylePanel(Image image)
    {
        var panelGray = GrayPanel;
        if (panelGray != null)
        {
            image.sprite = panelGray;
            image.type = Image.Type.Sliced;
            // Larger multipliers draw the 150-pixel sliced borders smaller on screen, keeping the
            // frame thin on a large panel.
            image.pixelsPerUnitMultiplier = 2.6f;
            // White leaves the sprite's own colours untinted.
            image.color = Color.white;
        }
        else
        {
            image.color = new Color(0.08f, 0.08f, 0.08f, 0.98f);
            // The outline frame is used only when the panel sprite is missing, standing in for the
            // sprite's border.
            // In the editor a missing component comes back as a fake-null object that ?? takes as
            // present; only Unity's == sees it as null.
            var outline = image.GetComponent<Outline>();
            if (outline == null) outline = image.gameObject.AddComponent<Outline>();
            outline.effectColor = Gold;
            // Shifts the outline 4 units right and 4 units down.
            outline.effectDistance = new Vector2(4f, -4f);
        }
    }

    /// <summary>
    /// Order matters here: the API object must exist before any load, and the overlay must exist
    /// before a queued Show can open it.
    /// </summary>
    private void Start()
    {
        // Creates a GroupApi object when GroupApi.Instance is null, before LoadMembers or any
        // action call needs one.
        EnsureGroupApi();
        BuildOpenButton();
        BuildOverlay();
        // Runs after BuildOverlay; if no parent Canvas was found, overlay is still null and Open
        // does nothing.
        if (openWhenReady) Open();
    }

    /// <summary>Paneli acar; panel henuz kurulmadiysa kurulur kurulmaz acilir.</summary>
    public void Show()
    {
        // Before Start the overlay is not built yet, so the request is queued through
        // openWhenReady instead.
        if (overlay == null)
        {
            // Panel henuz kurulmadi — Start'ta acilir.
            openWhenReady = true;
            return;
        }
        Open();
    }

    private void OnDestroy()
    {
        if (refreshRoutine != null) StopCoroutine(refreshRoutine);
    }

    private void Open()
    {
        // Without a parent Canvas no panel was built, so there is nothing to open.
        if (overlay == null) return;
        // Resets the invite caption, which may still show a progress or failure text from an
        // earlier share.
        SetInviteCaption(InviteCaption);
        overlay.SetActive(true);
        // Moves the overlay to the end of its canvas siblings, so it is drawn above the scene UI
        // and catches clicks before it.
        overlay.transform.SetAsLastSibling();
        // Forces the first response after opening to rebuild the rows, even if it matches what was
        // shown before closing.
        lastContentSignature = string.Empty;
        LoadMembers();
        // Guarded so that repeated Open calls while the panel is visible do not stack refresh
        // loops.
        if (refreshRoutine == null) refreshRoutine = StartCoroutine(RefreshWhileOpen());
    }

    /// <summary>
    /// Hides any open confirmation first, so reopening does not show a stale prompt with its
    /// pending member or action. It then stops the refresh loop and clears its handle, so the next
    /// Open can start a new one.
    /// </summary>
    private void Close()
    {
        HideRemovalConfirmation();
        overlay.SetActive(false);
        if (refreshRoutine != null)
        {
            StopCoroutine(refreshRoutine);
            refreshRoutine = null;
        }
    }

    private IEnumerator RefreshWhileOpen()
    {
        // One wait instance is reused for every pass; WaitForSeconds runs on scaled time, so a
        // time scale of 0 pauses the refresh.
        var wait = new WaitForSeconds(5f);
        // The first reload comes 5 seconds after Open, which has already loaded once.
        while (overlay != null && overlay.activeSelf)
        {
            yield return wait;
            LoadMembers();
        }
        // Clears the handle when the loop ends by itself, e.g. because the overlay was
        // deactivated, so a later Open starts a fresh loop.
        refreshRoutine = null;
    }

    /// <summary>
    /// Requests the member panel and, when its content differs from what is shown, rebuilds the
    /// rows, the title and the footer buttons.
    /// </summary>
    private void LoadMembers()
    {
        // Needs both PlayerPrefs ids to parse as GUIDs and a GroupApi instance; otherwise the
        // title reports the failure and no request is sent.
        if (!System.Guid.TryParse(PlayerPrefs.GetString("SelectedGroupId", string.Empty), out var groupId)
            || !System.Guid.TryParse(PlayerPrefs.GetString("PlayerId", string.Empty), out var currentPlayerId)
            || GroupApi.Instance == null)
        {
            SetTitle("GRUP ÜYELERİ • BİLGİ ALINAMADI");
            return;
        }

        StartCoroutine(GroupApi.Instance.GetMemberPanel(groupId, currentPlayerId, (response, _) =>
        {
            // A null response clears the signature, so the next successful response is applied
            // even if it is unchanged.
            if (response == null)
            {
                lastContentSignature = string.Empty;
                SetTitle("GRUP ÜYELERİ • ŞU ANDA ALINAMADI");
                return;
            }

            // Missing arrays are treated as empty, so the signature and the loops below can run on
            // them.
            var requests = response.requests ?? System.Array.Empty<JoinRequestDto>();
            var members = response.members ?? System.Array.Empty<GroupMemberDto>();

            // Her yenilemede temizleyip yeniden kurmak butonlara basilmasini zorlastirir
            // — ayni liste geldiyse dokunma.
            string signature = (response.deletePending ? "D" : "") + BuildContentSignature(response.isOwner, members, requests);
            if (signature == lastContentSignature) return;
            lastContentSignature = signature;
            // Kept for AskLeaveGroup's wording; both values change only together with the
            // signature, which includes isOwner and every member.
            currentIsOwner = response.isOwner;
            currentMemberCount = members.Length;

            // Kurucu: davet linki ve silme. Uye: grubu birakma. Grup silinecekse bu butonlar gizlenir.
            if (inviteButton != null) inviteButton.gameObject.SetActive(response.isOwner && !response.deletePending);
            if (leaveButton != null) leaveButton.gameObject.SetActive(!response.deletePending);
            if (deleteButton != null) deleteButton.gameObject.SetActive(response.isOwner && !response.deletePending);

            // Rows are destroyed and recreated, and the button lambdas on the old rows go with
            // them.
            ClearRows();
            // deletePending takes precedence over the request count. For example, an owner with 3
            // requests and no pending deletion sees "GRUP ÜYELERİ • 3 BEKLEYEN İSTEK", while a
            // non-owner just sees "GRUP ÜYELERİ".
            SetTitle(response.deletePending
                ? "GRUP ÜYELERİ • MAÇ BİTİNCE SİLİNECEK"
                : response.isOwner && requests.Length > 0
                    ? $"GRUP ÜYELERİ • {requests.Length} BEKLEYEN İSTEK"
                    : "GRUP ÜYELERİ");

            // Requests are shown only to the owner, above the members, in the order the response
            // lists them.
            if (response.isOwner)
                foreach (var request in requests) AddRequestRow(request);

            foreach (var member in members) AddMemberRow(member, response.isOwner);
        }));
    }

    // Kurucunun gruba katilim linki olusturup paylasmasi.
    private Button inviteButton;
    /// <summary>
    /// Label of the invite button, reused to show progress and results.
    /// </summary>
    private TMP_Text inviteCaption;
    /// <summary>
    /// True from the tap until CreateLink calls back; further taps are ignored in the meantime.
    /// </summary>
    private bool inviteBusy;
    private const string InviteCaption = "DAVET BAĞLANTISI GÖNDER";

    /// <summary>
    /// Creates an invite link for the selected group and passes a share text to
    /// GroupInviteLinks.Share, showing each stage on the invite button caption.
    /// </summary>
    private void ShareInviteLink()
    {
        string groupIdText = PlayerPrefs.GetString("SelectedGroupId", string.Empty);
        // The id must parse as a GUID, but the original text is what gets passed on.
        if (inviteBusy || !System.Guid.TryParse(groupIdText, out _)) return;
        inviteBusy = true;
        SetInviteCaption("HAZIRLANIYOR...");
        StartCoroutine(GroupInviteLinks.CreateLink(groupIdText, false, (link, error) =>
        {
            inviteBusy = false;
            // On failure the busy flag is already cleared, so the button can be tapped again.
            if (link == null)
            {
                SetInviteCaption("ALINAMADI • YENİDEN DENE");
                return;
            }

            bool shared = GroupInviteLinks.Share(GroupInviteLinks.ShareText(link.groupName, link.url));
            // When Share returns true the caption goes back to normal; when it returns false the
            // caption says the text was copied to the clipboard.
            SetInviteCaption(shared ? InviteCaption : "PANOYA KOPYALANDI");
        }));
    }

    private void SetInviteCaption(string value)
    {
        if (inviteCaption != null) inviteCaption.text = value;
    }

    /// <summary>
    /// Builds a string that changes when the owner flag or any listed member or request field
    /// changes. It puts the owner flag first, then members as id:name:role, then requests as
    /// requestId:playerId:name, with sections split by "#" and items by "|". For example, an owner
    /// whose only member has id "m1", name "N" and role "Owner", with no requests, gives
    /// "1#m1:N:Owner#".
    /// </summary>
    private static string BuildContentSignature(bool isOwner, GroupMemberDto[] members, JoinRequestDto[] requests)
    {
        string memberPart = string.Join("|", System.Linq.Enumerable.Select(
            members, member => $"{member.playerId}:{member.displayName}:{member.role}"));
        string requestPart = string.Join("|", System.Linq.Enumerable.Select(
            requests, request => $"{request.requestId}:{request.playerId}:{request.displayName}"));
        return $"{(isOwner ? "1" : "0")}#{memberPart}#{requestPart}";
    }

    /// <summary>
    /// Buttons are right-anchored and 190 units wide, so KABUL spans 432 to 242 units from the
    /// right edge and REDDET spans 228 to 38, leaving a 14-unit gap.
    /// </summary>
    private void AddRequestRow(JoinRequestDto request)
    {
        var row = CreateRow($"{request.displayName} • KATILMA İSTEĞİ");
        // The lambdas capture this request's id string, which is parsed only when a button is
        // tapped.
        CreateRowButton(row.transform, "KABUL", new Vector2(-242f, 0f), () => ActOnRequest(request.requestId, true));
        CreateRowButton(row.transform, "REDDET", new Vector2(-38f, 0f), () => ActOnRequest(request.requestId, false));
    }

    private void AddMemberRow(GroupMemberDto member, bool currentPlayerIsOwner)
    {
        // The role match ignores case, so "owner" and "OWNER" also count.
        bool memberIsOwner = string.Equals(member.role, "Owner", System.StringComparison.OrdinalIgnoreCase);
        var row = CreateRow(memberIsOwner ? $"{member.displayName} • GRUP SAHİBİ" : member.displayName);
        // Kurucu diger uyeleri gruptan cikarabilir, kendisi icin buton gosterilmez.
        if (currentPlayerIsOwner && !memberIsOwner)
            CreateRowButton(row.transform, "ÇIKAR", new Vector2(-38f, 0f), () => ShowRemovalConfirmation(member));
    }

    /// <summary>
    /// Reuses the shared dialog for removing this member; EVET then takes ConfirmMemberRemoval's
    /// removal branch.
    /// </summary>
    private void ShowRemovalConfirmation(GroupMemberDto member)
    {
        pendingRemoval = member;
        // A leave/delete prompt left open must not be what EVET runs for this removal.
        pendingConfirmAction = null;
        removalConfirmationText.text = $"{member.displayName} gruptan çıkarılsın mı?";
        removalConfirmation.SetActive(true);
        // The scroll list is created after this dialog under the same panel, so without this call
        // the rows would be drawn over it.
        removalConfirmation.transform.SetAsLastSibling();
    }

    /// <summary>
    /// İPTAL handler and cleanup for all three uses of the dialog; resetting removalInProgress here
    /// also releases the EVET guard.
    /// </summary>
    private void HideRemovalConfirmation()
    {
        removalInProgress = false;
        pendingRemoval = null;
        pendingConfirmAction = null;
        if (removalConfirmation != null) removalConfirmation.SetActive(false);
    }

    /// <summary>
    /// EVET handler: runs the pending leave or delete action if one is set, otherwise removes
    /// pendingRemoval from the group.
    /// </summary>
    private void ConfirmMemberRemoval()
    {
        // Uye cikarma disindaki (ayril/sil) aksiyonlar ayni onay tabakasini kullanir — ayrica
        // pendingConfirmAction doluysa onu calistir.
        if (pendingConfirmAction != null)
        {
            // A leave or delete that is already in flight, or has finished and is waiting for the
            // reload, is not started twice.
            if (!removalInProgress) pendingConfirmAction();
            return;
        }

        // Any missing piece makes the tap do nothing and leaves the dialog open.
        if (removalInProgress
            || pendingRemoval == null
            || !System.Guid.TryParse(pendingRemoval.playerId, out var targetPlayerId)
            || !System.Guid.TryParse(PlayerPrefs.GetString("SelectedGroupId", string.Empty), out var groupId)
            || !System.Guid.TryParse(PlayerPrefs.GetString("PlayerId", string.Empty), out var currentPlayerId)
            || GroupApi.Instance == null)
        {
            return;
        }

        // Set before the call, so further EVET taps are ignored until it answers.
        removalInProgress = true;
        removalConfirmationText.text = "Üye gruptan çıkarılıyor...";
        StartCoroutine(GroupApi.Instance.RemoveMember(groupId, currentPlayerId, targetPlayerId, (success, message) =>
        {
            // On failure the dialog stays open and shows the server's message, or a default text
            // when that is blank, and EVET works again.
            if (!success)
            {
                removalInProgress = false;
                removalConfirmationText.text = string.IsNullOrWhiteSpace(message)
                    ? "İşlem tamamlanamadı."
                    : message;
                return;
            }
            // On success the dialog closes and the list reloads without the removed member.
            HideRemovalConfirmation();
            LoadMembers();
        }));
    }

    private Button leaveButton, deleteButton;
    private bool currentIsOwner;
    private int currentMemberCount;
    private System.Action pendingConfirmAction;

    /// <summary>
    /// Opens the shared dialog for leave or delete; clearing pendingRemoval and storing action
    /// sends the next EVET tap to that action.
    /// </summary>
    private void ShowActionConfirmation(string message, System.Action action)
    {
        pendingRemoval = null;
        pendingConfirmAction = action;
        removalInProgress = false;
        removalConfirmationText.text = message;
        removalConfirmation.SetActive(true);
        removalConfirmation.transform.SetAsLastSibling();
    }

    /// <summary>
    /// The wording depends on the last applied response: one text for a non-owner, one for an owner
    /// with other members, one for an owner alone. Before any response the values are false and 0,
    /// which gives the non-owner text.
    /// </summary>
    private void AskLeaveGroup()
    {
        string message = !currentIsOwner
            ? "Gruptan ayrılmak istiyor musun?"
            : currentMemberCount > 1
                ? "Gruptan ayrılırsan grup sahipliği en eski üyeye geçer. Ayrılmak istiyor musun?"
                : "Grupta başka üye yok; ayrılırsan grup ve içindeki her şey silinir. Ayrılmak istiyor musun?";
        ShowActionConfirmation(message, () => RunGroupAction(false));
    }

    private void AskDeleteGroup()
    {
        ShowActionConfirmation("Grup ve içindeki her şey (istatistikler, ustalık belgeleri, oyun geceleri) " +
            "kalıcı olarak silinecek. Emin misin?", () => RunGroupAction(true));
    }

    /// <summary>
    /// Sends a leave or delete request for the selected group; the same callback handles both.
    /// </summary>
    private void RunGroupAction(bool delete)
    {
        if (!System.Guid.TryParse(PlayerPrefs.GetString("SelectedGroupId", string.Empty), out var groupId)
            || !System.Guid.TryParse(PlayerPrefs.GetString("PlayerId", string.Empty), out var currentPlayerId)
            || GroupApi.Instance == null)
        {
            return;
        }

        // Set before the call so EVET is ignored; on success it is never cleared, so the action
        // cannot run again before the scene reloads.
        removalInProgress = true;
        removalConfirmationText.text = delete ? "Grup siliniyor..." : "Gruptan ayrılıyorsun...";
        System.Action<GroupActionResponse, string> done = (response, error) =>
        {
            // On failure EVET is released and the error text, or a default text, is shown.
            if (response == null)
            {
                removalInProgress = false;
                removalConfirmationText.text = string.IsNullOrWhiteSpace(error) ? "İşlem tamamlanamadı." : error;
                return;
            }

            // A server message takes precedence. Otherwise delete gets a fixed text, and leave
            // names the new owner when one is returned.
            removalConfirmationText.text = !string.IsNullOrWhiteSpace(response.message)
                ? response.message
                : delete
                    ? "Grup silindi."
                    : !string.IsNullOrWhiteSpace(response.newOwnerName)
                        ? $"Gruptan ayrıldın. Grubun yeni sahibi: {response.newOwnerName}."
                        : "Gruptan ayrıldın.";
            StartCoroutine(ReloadGroupsAfterAction());
        };
        StartCoroutine(delete
            ? GroupApi.Instance.DeleteGroup(groupId, currentPlayerId, done)
            : GroupApi.Instance.LeaveGroup(groupId, currentPlayerId, done));
    }

    // Secili grup artik gecersiz: mesaj okunduktan sonra secim silinir ve sahne yeniden yuklenir.
    private IEnumerator ReloadGroupsAfterAction()
    {
        // A realtime wait keeps the result text readable for 2.5 seconds even with the time scale
        // at 0.
        yield return new WaitForSecondsRealtime(2.5f);
        // Removed so the reloaded scene does not find the group that was just left or deleted.
        PlayerPrefs.DeleteKey("SelectedGroupId");
        // Loading the active scene by name restarts it, discarding this overlay along with it.
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
    }

    /// <summary>
    /// Approves or rejects one join request on behalf of the current player.
    /// </summary>
    private void ActOnRequest(string requestIdText, bool approve)
    {
        if (!System.Guid.TryParse(requestIdText, out var requestId)
            || !System.Guid.TryParse(PlayerPrefs.GetString("PlayerId", string.Empty), out var creatorId)
            || GroupApi.Instance == null)
        {
            return;
        }

        // Sonuc beklenir: basari -> liste yenilenir, hata -> baslikta bildirilir.
        System.Action<bool, string> done = (success, message) =>
        {
            // A failure only changes the title; the request rows stay as they were.
            if (success) LoadMembers();
            else SetTitle("GRUP ÜYELERİ • İŞLEM TAMAMLANAMADI");
        };
        StartCoroutine(approve
            ? GroupApi.Instance.ApproveJoinRequest(requestId, creatorId, done)
            : GroupApi.Instance.RejectJoinRequest(requestId, creatorId, done));
    }

    // --- Ogelerin kurulmasi ---

    private void BuildOpenButton()
    {
        // Yonetim gorunumunde acma butonu gerekmez.
        if (GroupNavigationContext.IsManagement)
        {
            return;
        }

        // The button is anchored and pivoted at the top-right corner, so the offset below places
        // the 350x72 button 30 units in from both edges.
        var button = CreateButton("GroupManagementButton", transform, "ÜYELER VE İSTEKLER",
            new Color(0.25f, 0.10f, 0.12f, 0.98f));
        var rect = (RectTransform)button.transform;
        rect.anchorMin = rect.anchorMax = new Vector2(1f, 1f);
        rect.pivot = new Vector2(1f, 1f);
        // Sag ust kose.
        rect.anchoredPosition = new Vector2(-30f, -30f);
        rect.sizeDelta = new Vector2(350f, 72f);
        // Calls Open directly; Start builds the overlay right after this button.
        button.onClick.AddListener(Open);
    }

    /// <summary>
    /// Builds the whole panel under the nearest parent Canvas and then hides it; without a Canvas
    /// nothing is built and overlay stays null.
    /// </summary>
    private void BuildOverlay()
    {
        var canvas = GetComponentInParent<Canvas>();
        if (canvas == null) return;

        overlay = CreateUi("GroupManagementOverlay", canvas.transform, typeof(Image));
        Stretch((RectTransform)overlay.transform);
        // A 78% black dimmer; as a raycast-target image it also catches clicks meant for the UI
        // behind it.
        overlay.GetComponent<Image>().color = new Color(0f, 0f, 0f, 0.78f);

        var panel = CreateUi("GroupManagementPanel", overlay.transform, typeof(Image));
        var panelRect = (RectTransform)panel.transform;
        // The panel covers the middle 76% of the width and 80% of the height.
        panelRect.anchorMin = new Vector2(0.12f, 0.10f);
        panelRect.anchorMax = new Vector2(0.88f, 0.90f);
        panelRect.offsetMin = panelRect.offsetMax = Vector2.zero;
        StylePanel(panel.GetComponent<Image>());

        titleText = CreateText(panel.transform, "Title", "GRUP ÜYELERİ", 34f);
        var titleRect = titleText.rectTransform;
        // Sol ustte.
        titleRect.anchorMin = new Vector2(0.05f, 0.88f);
        titleRect.anchorMax = new Vector2(0.45f, 0.98f);
        titleRect.offsetMin = titleRect.offsetMax = Vector2.zero;
        titleText.alignment = TextAlignmentOptions.MidlineLeft;
        // Auto sizing between 20 and 34 keeps longer titles, such as the pending-request one, on
        // one line within their 40% of the width.
        titleText.enableAutoSizing = true;
        titleText.fontSizeMin = 20f;
        titleText.fontSizeMax = 34f;
        titleText.textWrappingMode = TextWrappingModes.NoWrap;
        titleText.color = TitleCream;
        titleText.fontStyle = FontStyles.Bold;

        // Altin antet ayirici.
        var headerLine = CreateUi("HeaderLine", panel.transform, typeof(Image));
        var lineRect = (RectTransform)headerLine.transform;
        lineRect.anchorMin = new Vector2(0.05f, 0.862f);
        lineRect.anchorMax = new Vector2(0.95f, 0.862f);
        // Offsets of plus and minus 1.5 give the line a height of 3 units.
        lineRect.offsetMin = new Vector2(0f, -1.5f);
        lineRect.offsetMax = new Vector2(0f, 1.5f);
        var lineImage = headerLine.GetComponent<Image>();
        lineImage.color = new Color(Gold.r, Gold.g, Gold.b, 0.85f);
        lineImage.raycastTarget = false;

        inviteButton = CreateButton("InviteLinkButton", panel.transform, InviteCaption,
            new Color(0.62f, 0.40f, 0.14f, 1f), GoldTint);
        var inviteRect = (RectTransform)inviteButton.transform;
        // The top strip is split into the title at 5–45%, invite at 46–76.5% and close at 78–95%
        // of the panel width.
        inviteRect.anchorMin = new Vector2(0.46f, 0.88f);
        inviteRect.anchorMax = new Vector2(0.765f, 0.98f);
        inviteRect.offsetMin = inviteRect.offsetMax = Vector2.zero;
        inviteCaption = inviteButton.GetComponentInChildren<TMP_Text>(true);
        inviteCaption.enableAutoSizing = true;
        inviteCaption.fontSizeMin = 16f;
        inviteCaption.fontSizeMax = 24f;
        inviteCaption.textWrappingMode = TextWrappingModes.NoWrap;
        inviteCaption.margin = new Vector4(10f, 0f, 10f, 0f);
        inviteButton.onClick.AddListener(ShareInviteLink);
        // Hidden until a response shows that the viewer is the owner.
        inviteButton.gameObject.SetActive(false);

        var closeButton = CreateButton("CloseButton", panel.transform, "KAPAT",
            new Color(0.28f, 0.29f, 0.32f, 1f));
        var closeRect = (RectTransform)closeButton.transform;
        closeRect.anchorMin = new Vector2(0.78f, 0.88f);
        closeRect.anchorMax = new Vector2(0.95f, 0.98f);
        closeRect.offsetMin = closeRect.offsetMax = Vector2.zero;
        closeButton.onClick.AddListener(Close);

        leaveButton = CreateButton("LeaveGroupButton", panel.transform, "GRUPTAN AYRIL",
            new Color(0.28f, 0.29f, 0.32f, 1f));
        var leaveRect = (RectTransform)leaveButton.transform;
        // The footer buttons sit at 3.5–12.5% of the height, below the list, with leave on the
        // left and delete on the right.
        leaveRect.anchorMin = new Vector2(0.05f, 0.035f);
        leaveRect.anchorMax = new Vector2(0.40f, 0.125f);
        leaveRect.offsetMin = leaveRect.offsetMax = Vector2.zero;
        leaveButton.onClick.AddListener(AskLeaveGroup);
        leaveButton.gameObject.SetActive(false);

        deleteButton = CreateButton("DeleteGroupButton", panel.transform, "GRUBU SİL",
            new Color(0.45f, 0.14f, 0.16f, 1f), DangerTint);
        var deleteRect = (RectTransform)deleteButton.transform;
        deleteRect.anchorMin = new Vector2(0.60f, 0.035f);
        deleteRect.anchorMax = new Vector2(0.95f, 0.125f);
        deleteRect.offsetMin = deleteRect.offsetMax = Vector2.zero;
        deleteButton.onClick.AddListener(AskDeleteGroup);
        deleteButton.gameObject.SetActive(false);

        // Built before the scroll list, so it sits below the list in sibling order; the dialog's
        // show methods correct this with SetAsLastSibling.
        BuildRemovalConfirmation(panel.transform);

        var scroll = CreateUi("MembersScroll", panel.transform, typeof(Image), typeof(ScrollRect));
        var scrollRect = (RectTransform)scroll.transform;
        // The list fills 15–85% of the height, between the footer buttons and the header line.
        scrollRect.anchorMin = new Vector2(0.05f, 0.15f);
        scrollRect.anchorMax = new Vector2(0.95f, 0.85f);
        scrollRect.offsetMin = scrollRect.offsetMax = Vector2.zero;
        scroll.GetComponent<Image>().color = new Color(0f, 0f, 0f, 0.18f);

        var viewport = CreateUi("Viewport", scroll.transform, typeof(Image), typeof(Mask));
        Stretch((RectTransform)viewport.transform);
        // The mask uses this image's shape but hides the image itself, so rows are clipped to the
        // viewport without a visible fill.
        viewport.GetComponent<Image>().color = Color.white;
        viewport.GetComponent<Mask>().showMaskGraphic = false;

        var content = CreateUi("Rows", viewport.transform, typeof(VerticalLayoutGroup), typeof(ContentSizeFitter));
        var contentRect = (RectTransform)content.transform;
        // Anchored to the top with a top pivot, so the content grows downward as rows are added.
        // The size fitter sets its height to the layout's preferred height; for example, three
        // 88-unit rows give 12 + 3 × 88 + 2 × 10 + 12 = 308 units.
        contentRect.anchorMin = new Vector2(0f, 1f);
        contentRect.anchorMax = Vector2.one;
        contentRect.pivot = new Vector2(0.5f, 1f);
        contentRect.anchoredPosition = Vector2.zero;
        contentRect.sizeDelta = Vector2.zero;
        var layout = content.GetComponent<VerticalLayoutGroup>();
        layout.spacing = 10f;
        layout.padding = new RectOffset(12, 12, 12, 12);
        layout.childControlHeight = true;
        layout.childControlWidth = true;
        layout.childForceExpandHeight = false;
        layout.childForceExpandWidth = true;
        content.GetComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;
        rowsContent = content.transform;

        var scrollComponent = scroll.GetComponent<ScrollRect>();
        scrollComponent.viewport = (RectTransform)viewport.transform;
        scrollComponent.content = contentRect;
        scrollComponent.horizontal = false;
        scrollComponent.vertical = true;

        // Hidden until Open.
        overlay.SetActive(false);
    }

    /// <summary>
    /// Builds the 660x260 centred dialog shared by removal, leave and delete, with the message in
    /// its upper part and EVET and İPTAL at 35% and 65% of its width.
    /// </summary>
    private void BuildRemovalConfirmation(Transform panel)
    {
        removalConfirmation = CreateUi("RemoveMemberConfirmation", panel, typeof(Image));
        var confirmRect = (RectTransform)removalConfirmation.transform;
        confirmRect.anchorMin = confirmRect.anchorMax = new Vector2(0.5f, 0.5f);
        confirmRect.pivot = new Vector2(0.5f, 0.5f);
        confirmRect.sizeDelta = new Vector2(660f, 260f);
        StylePanel(removalConfirmation.GetComponent<Image>());

        removalConfirmationText = CreateText(removalConfirmation.transform, "Message", "Üye gruptan çıkarılsın mı?", 28f);
        var messageRect = removalConfirmationText.rectTransform;
        messageRect.anchorMin = new Vector2(0.08f, 0.50f);
        messageRect.anchorMax = new Vector2(0.92f, 0.90f);
        messageRect.offsetMin = messageRect.offsetMax = Vector2.zero;
        removalConfirmationText.alignment = TextAlignmentOptions.Center;
        removalConfirmationText.enableAutoSizing = true;
        removalConfirmationText.fontSizeMin = 18f;
        removalConfirmationText.fontSizeMax = 28f;
        // Normal wrapping lets the longer leave and delete warnings run over several lines.
        removalConfirmationText.textWrappingMode = TextWrappingModes.Normal;

        var yesButton = CreateButton("ConfirmRemoveButton", removalConfirmation.transform, "EVET",
            new Color(0.45f, 0.14f, 0.16f, 1f), DangerTint);
        var yesRect = (RectTransform)yesButton.transform;
        yesRect.anchorMin = yesRect.anchorMax = new Vector2(0.35f, 0.25f);
        yesRect.sizeDelta = new Vector2(180f, 62f);
        yesButton.onClick.AddListener(ConfirmMemberRemoval);

        var noButton = CreateButton("CancelRemoveButton", removalConfirmation.transform, "İPTAL",
            new Color(0.28f, 0.29f, 0.32f, 1f));
        var noRect = (RectTransform)noButton.transform;
        noRect.anchorMin = noRect.anchorMax = new Vector2(0.65f, 0.25f);
        noRect.sizeDelta = new Vector2(180f, 62f);
        noButton.onClick.AddListener(HideRemovalConfirmation);

        removalConfirmation.SetActive(false);
    }

    /// <summary>
    /// Each row is a gold image with a dark fill inset by 3 units, which leaves a 3-unit gold
    /// frame. Its label takes the left 62%, so the right side stays free for buttons.
    /// </summary>
    private GameObject CreateRow(string label)
    {
        var row = CreateUi("GroupMemberRow", rowsContent, typeof(Image), typeof(LayoutElement));
        var rowFrame = row.GetComponent<Image>();
        rowFrame.color = new Color(Gold.r, Gold.g, Gold.b, 0.9f);
        var rowFill = CreateUi("RowFill", row.transform, typeof(Image));
        var fillRect = (RectTransform)rowFill.transform;
        fillRect.anchorMin = Vector2.zero;
        fillRect.anchorMax = Vector2.one;
        fillRect.offsetMin = new Vector2(3f, 3f);
        fillRect.offsetMax = new Vector2(-3f, -3f);
        var fillImage = rowFill.GetComponent<Image>();
        fillImage.color = RowDark;
        fillImage.raycastTarget = false;
        // Read by the layout group, which controls child heights, so every row is 88 units tall.
        row.GetComponent<LayoutElement>().preferredHeight = 88f;

        var text = CreateText(row.transform, "PlayerNameText", label, 26f);
        var textRect = text.rectTransform;
        textRect.anchorMin = new Vector2(0f, 0f);
        textRect.anchorMax = new Vector2(0.62f, 1f);
        textRect.offsetMin = new Vector2(38f, 0f);
        textRect.offsetMax = Vector2.zero;
        text.alignment = TextAlignmentOptions.MidlineLeft;
        return row;
    }

    /// <summary>
    /// Colours follow the label text: KABUL gets a green background and any other label dark red.
    /// The text tint is green for KABUL, white for ÇIKAR and red otherwise. The background colour
    /// shows only when the gray button sprite is missing.
    /// </summary>
    private void CreateRowButton(Transform parent, string label, Vector2 position, UnityEngine.Events.UnityAction action)
    {
        var background = label == "KABUL"
            ? new Color(0.16f, 0.38f, 0.25f, 1f)
            : new Color(0.45f, 0.14f, 0.16f, 1f);
        var tint = label == "KABUL" ? AcceptTint : label == "ÇIKAR" ? Color.white : DangerTint;
        var button = CreateButton($"{label}Button", parent, label, background, tint);
        var rect = (RectTransform)button.transform;
        // Right-anchored and vertically centred, so position.x is the gap from the row's right
        // edge.
        rect.anchorMin = rect.anchorMax = new Vector2(1f, 0.5f);
        rect.pivot = new Vector2(1f, 0.5f);
        rect.anchoredPosition = position;
        rect.sizeDelta = new Vector2(190f, 70f);
        button.onClick.AddListener(action);
    }

    private static Button CreateButton(string name, Transform parent, string label, Color color)
    {
        return CreateButton(name, parent, label, color, Color.white);
    }

    /// <summary>
    /// When the gray sprite loads, it replaces the colour argument and the image is left untinted,
    /// so only the label tint tells buttons apart.
    /// </summary>
    private static Button CreateButton(string name, Transform parent, string label, Color color, Color tint)
    {
        var buttonObject = CreateUi(name, parent, typeof(Image), typeof(Button));
        var image = buttonObject.GetComponent<Image>();
        var graySprite = GrayButton;
        if (graySprite != null)
        {
            image.sprite = graySprite;
            image.type = Image.Type.Simple;
            image.preserveAspect = false;
            image.color = Color.white;
        }
        else
        {
            image.color = color;
        }
        var button = buttonObject.GetComponent<Button>();
        var text = CreateText(buttonObject.transform, "Text (TMP)", label, 24f);
        Stretch(text.rectTransform);
        text.alignment = TextAlignmentOptions.Center;
        text.color = tint;
        text.fontStyle = FontStyles.Bold;
        return button;
    }

    /// <summary>
    /// Applies UiFont before setting the text and size; the cream colour is a default that callers
    /// may override.
    /// </summary>
    private static TMP_Text CreateText(Transform parent, string name, string value, float size)
    {
        var textObject = CreateUi(name, parent, typeof(TextMeshProUGUI));
        var text = textObject.GetComponent<TextMeshProUGUI>();
        UiFont.Apply(text);
        text.text = value;
        text.fontSize = size;
        text.color = new Color(0.94f, 0.91f, 0.82f, 1f);
        text.raycastTarget = false;
        return text;
    }

    /// <summary>
    /// The RectTransform is passed at construction, so the object is a UI element from the start.
    /// SetParent with false keeps the local anchors and sizes instead of adjusting them for the
    /// parent.
    /// </summary>
    private static GameObject CreateUi(string name, Transform parent, params System.Type[] components)
    {
        var obj = new GameObject(name, typeof(RectTransform));
        foreach (var component in components) obj.AddComponent(component);
        obj.transform.SetParent(parent, false);
        return obj;
    }

    private static void Stretch(RectTransform rect)
    {
        rect.anchorMin = Vector2.zero;
        rect.anchorMax = Vector2.one;
        rect.offsetMin = rect.offsetMax = Vector2.zero;
    }

    private void ClearRows()
    {
        if (rowsContent == null) return;
        // Walks backwards from the last child; Destroy takes effect at the end of the frame, so
        // the child count does not change during the loop.
        for (int i = rowsContent.childCount - 1; i >= 0; i--)
            Destroy(rowsContent.GetChild(i).gameObject);
    }

    private void SetTitle(string value)
    {
        if (titleText != null) titleText.text = value;
    }

    private static void EnsureGroupApi()
    {
        if (GroupApi.Instance == null) new GameObject("GroupApi").AddComponent<GroupApi>();
    }
}
