/*
 * Wraps the backend's group endpoints as Unity coroutines. Each one builds a GET query or a JSON
 * POST body from the DTO classes, attaches session data through ServerConfig.AddSession, waits for
 * the response and reports the outcome only through its callback. Nothing is sent until the
 * returned enumerator is run, for example with StartCoroutine. Callers reach the component through
 * the static Instance, which is set in Awake. Delete and leave share one helper that parses a
 * structured result, while the other calls hand back raw response text as the error.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Collections;
using System;

public class GroupApi : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake, so it stays null until a GroupApi has woken; if several instances exist,
    /// the last one to wake replaces the earlier reference.
    /// </summary>
    public static GroupApi Instance;

    /// <summary>
    /// Every endpoint path is appended directly to this value, so it must keep its trailing slash.
    /// </summary>
    private const string BaseUrl = "https://www.game-backend.example/api/groups/";

    private void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Queries the player's group list. On a transport or HTTP failure the error is logged and the
    /// callback receives null instead of a response, so callers must check for null.
    /// </summary>
    public IEnumerator GetMyGroups(Guid playerId, Action<GroupListResponse> callback)
    {
        string url = $"{BaseUrl}my?playerId={playerId}";

        using UnityWebRequest request = UnityWebRequest.Get(url);
        ServerConfig.AddSession(request);
        yield return request.SendWebRequest();

        if (request.result != UnityWebRequest.Result.Success)
        {
            Debug.LogError($"Gruplar alınamadı: {request.error}");
            callback?.Invoke(null);
            yield break;
        }

        // JsonUtility maps the body onto GroupListResponse by field name, and keys absent from the
        // body leave the matching fields at their defaults.
        GroupListResponse response = JsonUtility.FromJson<GroupListResponse>(request.downloadHandler.text);
        callback?.Invoke(response);
    }

    /// <summary>
    /// Posts the owner and name as JSON. On failure the raw response body is handed back unchanged
    /// as the message, so it may still be JSON or carry quotes.
    /// </summary>
    public IEnumerator CreateGroup(Guid ownerPlayerId, string groupName, Action<bool, string, GroupDto> callback)
    {
        string url = $"{BaseUrl}create";

        CreateGroupRequest data = new CreateGroupRequest
        {
            ownerPlayerId = ownerPlayerId.ToString(),
            groupName = groupName
        };

        string json = JsonUtility.ToJson(data);

        using UnityWebRequest request = new UnityWebRequest(url, "POST");
        // The body goes out as raw UTF-8 bytes with a JSON content type. A DownloadHandlerBuffer
        // is set explicitly because a request built with this constructor has no download handler,
        // and both branches below read downloadHandler.text.
        byte[] bodyRaw = System.Text.Encoding.UTF8.GetBytes(json);
        request.uploadHandler = new UploadHandlerRaw(bodyRaw);
        request.downloadHandler = new DownloadHandlerBuffer();
        request.SetRequestHeader("Content-Type", "application/json");

        ServerConfig.AddSession(request);
        yield return request.SendWebRequest();

        if (request.result != UnityWebRequest.Result.Success)
        {
            callback?.Invoke(false, request.downloadHandler.text, null);
            yield break;
        }

        CreateGroupResponse response = JsonUtility.FromJson<CreateGroupResponse>(request.downloadHandler.text);

        // The returned group is assembled locally from the response rather than fetched again: the
        // creator is counted as the single member, and every other counter stays at 0.
        GroupDto createdGroup = new GroupDto
        {
            id = response.groupId,
            name = response.groupName,
            memberCount = 1,
            activeChallengeCount = 0
        };

        callback?.Invoke(true, "", createdGroup);
    }

    /// <summary>
    /// Looks up one group by name. EscapeURL encodes characters such as spaces, &amp; or = so a
    /// name cannot split or extend the query string. A failure returns false with the raw body.
    /// </summary>
    public IEnumerator SearchGroup(string groupName, Action<bool, string, SearchGroupResponse> callback)
    {
        string url = $"{BaseUrl}search?groupName={UnityWebRequest.EscapeURL(groupName)}";

        using UnityWebRequest request = UnityWebRequest.Get(url);
        ServerConfig.AddSession(request);
        yield return request.SendWebRequest();

        if (request.result != UnityWebRequest.Result.Success)
        {
            callback?.Invoke(false, request.downloadHandler.text, null);
            yield break;
        }

        SearchGroupResponse response = JsonUtility.FromJson<SearchGroupResponse>(request.downloadHandler.text);

        callback?.Invoke(true, "", response);
    }

    /// <summary>
    /// Sends a join request for the player. Success yields a GroupDto built from the response with
    /// memberCount and every other counter left at 0, since the response carries no counts.
    /// </summary>
    public IEnumerator JoinGroup(Guid groupId, Guid playerId, Action<bool, string, GroupDto> callback)
    {
        string url = $"{BaseUrl}join";

        JoinGroupRequest data = new JoinGroupRequest
        {
            groupId = groupId.ToString(),
            playerId = playerId.ToString()
        };

        string json = JsonUtility.ToJson(data);

        using UnityWebRequest request = new UnityWebRequest(url, "POST");
        byte[] bodyRaw = System.Text.Encoding.UTF8.GetBytes(json);
        request.uploadHandler = new UploadHandlerRaw(bodyRaw);
        request.downloadHandler = new DownloadHandlerBuffer();
        request.SetRequestHeader("Content-Type", "application/json");

        ServerConfig.AddSession(request);
        yield return request.SendWebRequest();

        if (request.result != UnityWebRequest.Result.Success)
        {
            callback?.Invoke(false, request.downloadHandler.text, null);
            yield break;
        }

        JoinGroupResponse response = JsonUtility.FromJson<JoinGroupResponse>(request.downloadHandler.text);

        GroupDto joinedGroup = new GroupDto
        {
            id = response.groupId,
            name = response.groupName,
            memberCount = 0,
            activeChallengeCount = 0
        };

        callback?.Invoke(true, "", joinedGroup);
    }

    /// <summary>
    /// Lists pending join requests for the owner. The boolean separates a 403 reply, which is
    /// passed as forbidden without a warning, from any other failure, which is logged. In both
    /// cases the list argument is null, and on success forbidden is false.
    /// </summary>
    public IEnumerator GetJoinRequests(Guid groupId, Guid ownerPlayerId, Action<JoinRequestListResponse, bool> callback)
    {
        string url = $"{BaseUrl}join-requests?groupId={groupId}&ownerPlayerId={ownerPlayerId}";

        Debug.Log("GetJoinRequests çağrıldı");
        Debug.Log("URL = " + url);

        using UnityWebRequest request = UnityWebRequest.Get(url);
        ServerConfig.AddSession(request);
        yield return request.SendWebRequest();

        if (request.result != UnityWebRequest.Result.Success)
        {
            bool forbidden = request.responseCode == 403;
            if (!forbidden)
                Debug.LogWarning("Katılma istekleri alınamadı: " + request.downloadHandler.text);
            callback?.Invoke(null, forbidden);
            yield break;
        }

        JoinRequestListResponse response = JsonUtility.FromJson<JoinRequestListResponse>(request.downloadHandler.text);
        callback?.Invoke(response, false);
    }

    /// <summary>
    /// Fetches members and requests as seen by the requesting player. The string argument is empty
    /// on success and holds the error text otherwise.
    /// </summary>
    public IEnumerator GetMemberPanel(Guid groupId, Guid requestingPlayerId, Action<GroupMemberPanelResponse, string> callback)
    {
        string url = $"{BaseUrl}member-panel?groupId={groupId}&requestingPlayerId={requestingPlayerId}";

        using UnityWebRequest request = UnityWebRequest.Get(url);
        ServerConfig.AddSession(request);
        yield return request.SendWebRequest();

        if (request.result != UnityWebRequest.Result.Success)
        {
            // Prefers the server's body as the error text, with surrounding double quotes
            // stripped, so a JSON string reply shows as bare text. An empty or blank body falls
            // back to Unity's own error description.
            string error = string.IsNullOrWhiteSpace(request.downloadHandler.text)
                ? request.error
                : request.downloadHandler.text.Trim('"');

            Debug.LogWarning("Grup üyeleri alınamadı: " + error);
            callback?.Invoke(null, error);
            yield break;
        }

        GroupMemberPanelResponse response = JsonUtility.FromJson<GroupMemberPanelResponse>(request.downloadHandler.text);
        callback?.Invoke(response, string.Empty);
    }

    /// <summary>
    /// Approves a join request on the owner's behalf. The callback gets true and an empty string on
    /// success, or false and the raw response body on failure.
    /// </summary>
    public IEnumerator ApproveJoinRequest(Guid requestId, Guid ownerPlayerId, Action<bool, string> callback)
    {
        string url = $"{BaseUrl}approve-request";

        JoinRequestActionRequest data = new JoinRequestActionRequest
        {
            requestId = requestId.ToString(),
            ownerPlayerId = ownerPlayerId.ToString()
        };

        string json = JsonUtility.ToJson(data);

        using UnityWebRequest request = new UnityWebRequest(url, "POST");
        byte[] bodyRaw = System.Text.Encoding.UTF8.GetBytes(json);
        request.uploadHandler = new UploadHandlerRaw(bodyRaw);
        request.downloadHandler = new DownloadHandlerBuffer();
        request.SetRequestHeader("Content-Type", "application/json");

        ServerConfig.AddSession(request);
        yield return request.SendWebRequest();

        if (request.result != UnityWebRequest.Result.Success)
        {
            callback?.Invoke(false, request.downloadHandler.text);
            yield break;
        }

        callback?.Invoke(true, "");
    }

    /// <summary>
    /// Same contract as ApproveJoinRequest, sent to the reject endpoint.
    /// </summary>
    public IEnumerator RejectJoinRequest(Guid requestId, Guid ownerPlayerId, Action<bool, string> callback)
    {
        string url = $"{BaseUrl}reject-request";

        JoinRequestActionRequest data = new JoinRequestActionRequest
        {
            requestId = requestId.ToString(),
            ownerPlayerId = ownerPlayerId.ToString()
        };

        string json = JsonUtility.ToJson(data);

        using UnityWebRequest request = new UnityWebRequest(url, "POST");
        byte[] bodyRaw = System.Text.Encoding.UTF8.GetBytes(json);
        request.uploadHandler = new UploadHandlerRaw(bodyRaw);
        request.downloadHandler = new DownloadHandlerBuffer();
        request.SetRequestHeader("Content-Type", "application/json");

        ServerConfig.AddSession(request);
        yield return request.SendWebRequest();

        if (request.result != UnityWebRequest.Result.Success)
        {
            callback?.Invoke(false, request.downloadHandler.text);
            yield break;
        }

        callback?.Invoke(true, "");
    }

    /// <summary>
    /// Yielding the helper's enumerator makes Unity run it as a nested coroutine, so this coroutine
    /// finishes only after the request and its callback are done.
    /// </summary>
    public IEnumerator DeleteGroup(Guid groupId, Guid ownerPlayerId, Action<GroupActionResponse, string> callback)
    {
        var data = new DeleteGroupRequest { groupId = groupId.ToString(), ownerPlayerId = ownerPlayerId.ToString() };
        yield return PostGroupAction("delete", JsonUtility.ToJson(data), callback);
    }

    /// <summary>
    /// Same flow as DeleteGroup, sending the member's id instead of the owner's.
    /// </summary>
    public IEnumerator LeaveGroup(Guid groupId, Guid playerId, Action<GroupActionResponse, string> callback)
    {
        var data = new LeaveGroupRequest { groupId = groupId.ToString(), playerId = playerId.ToString() };
        yield return PostGroupAction("leave", JsonUtility.ToJson(data), callback);
    }

    // /delete ve /leave aynı sözleşmeyi kullanıyor: POST + JSON gövde, başarıda GroupActionResponse,
    // hata durumunda JSON ya da düz string gövde.
    private IEnumerator PostGroupAction(string action, string json, Action<GroupActionResponse, string> callback)
    {
        string url = BaseUrl + action;

        using UnityWebRequest request = new UnityWebRequest(url, "POST");
        byte[] bodyRaw = System.Text.Encoding.UTF8.GetBytes(json);
        request.uploadHandler = new UploadHandlerRaw(bodyRaw);
        request.downloadHandler = new DownloadHandlerBuffer();
        request.SetRequestHeader("Content-Type", "application/json");
        // The stored account token is sent in this header, as an empty value when none has been
        // saved, alongside whatever AddSession attaches.
        request.SetRequestHeader("X-Session-Token", PlayerPrefs.GetString("AccountSessionToken", ""));

        ServerConfig.AddSession(request);
        yield return request.SendWebRequest();

        // The body is inspected even when the request failed, because the server can describe an
        // error in a JSON GroupActionResponse.
        string body = request.downloadHandler.text ?? "";
        GroupActionResponse actionResponse = null;
        // Only bodies that start with an opening brace after leading whitespace are parsed.
        // JsonUtility throws ArgumentException on malformed JSON; catching it lets a bad body
        // simply leave actionResponse null.
        if (body.TrimStart().StartsWith("{"))
        {
            try { actionResponse = JsonUtility.FromJson<GroupActionResponse>(body); }
            catch (ArgumentException) { actionResponse = null; }
        }

        // Success needs all three: an HTTP success, a parsed body and its success flag set. A 200
        // reply with plain text, or with success false, takes the error branch.
        if (request.result == UnityWebRequest.Result.Success && actionResponse != null && actionResponse.success)
        {
            // The error argument is null on success here, whereas the other calls pass an empty
            // string.
            callback?.Invoke(actionResponse, null);
        }
        else
        {
            // Error text is chosen in order: the parsed message if it is not blank, then a
            // non-JSON body with its quotes stripped, then a generic fallback. For example, a body
            // of {"success":false} with no message and a blank body both end at the fallback text.
            string error = actionResponse != null && !string.IsNullOrWhiteSpace(actionResponse.message)
                ? actionResponse.message
                : (!string.IsNullOrWhiteSpace(body) && !body.TrimStart().StartsWith("{") ? body.Trim('"') : "İşlem tamamlanamadı.");
            callback?.Invoke(null, error);
        }
    }

    // Kurucunun elle üye atması.
    public IEnumerator RemoveMember(Guid groupId, Guid ownerPlayerId, Guid memberPlayerId, Action<bool, string> callback)
    {
        string url = $"{BaseUrl}remove-member";

        RemoveGroupMemberRequest data = new RemoveGroupMemberRequest
        {
            groupId = groupId.ToString(),
            ownerPlayerId = ownerPlayerId.ToString(),
            memberPlayerId = memberPlayerId.ToString()
        };

        string json = JsonUtility.ToJson(data);

        using UnityWebRequest request = new UnityWebRequest(url, "POST");
        byte[] bodyRaw = System.Text.Encoding.UTF8.GetBytes(json);
        request.uploadHandler = new UploadHandlerRaw(bodyRaw);
        request.downloadHandler = new DownloadHandlerBuffer();
        request.SetRequestHeader("Content-Type", "application/json");
        request.SetRequestHeader("X-Session-Token", PlayerPrefs.GetString("AccountSessionToken", ""));

        ServerConfig.AddSession(request);
        yield return request.SendWebRequest();

        // The message is built from the response whatever the outcome: the body with quotes
        // trimmed, or Unity's error text when the body is blank. On success it therefore carries
        // whatever text the server returned.
        string message = string.IsNullOrWhiteSpace(request.downloadHandler.text)
            ? request.error
            : request.downloadHandler.text.Trim('"');

        // Success depends only on the request result; the body is never parsed.
        callback?.Invoke(request.result == UnityWebRequest.Result.Success, message);
    }
}
