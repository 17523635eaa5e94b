using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>A group's invite link as the backend hands it out.</summary>
[Serializable]
public class GroupInviteLink
{
    public string groupName;
    public string url;
}

public static class GroupInviteLinks
{
    /// <summary>
    /// Coroutine. With renew false the group's current link comes back, so links already sent stay
    /// valid; true asks for a new one. The callback gets the link, or null and the error text.
    /// </summary>
    public static IEnumerator CreateLink(string groupId, bool renew, Action<GroupInviteLink, string> callback)
    {
        string url = $"{ServerConfig.ApiUrl}groups/invite-link?groupId={UnityWebRequest.EscapeURL(groupId)}&renew={(renew ? "true" : "false")}";

        using UnityWebRequest request = UnityWebRequest.Get(url);
        ServerConfig.AddSession(request);
        yield return request.SendWebRequest();

        if (request.result != UnityWebRequest.Result.Success)
        {
            // A failure with no body (no connection) has only the transport error to show.
            string error = string.IsNullOrWhiteSpace(request.downloadHandler.text) ? request.error : request.downloadHandler.text;
            callback?.Invoke(null, error);
            yield break;
        }

        callback?.Invoke(JsonUtility.FromJson<GroupInviteLink>(request.downloadHandler.text), string.Empty);
    }

    public static string ShareText(string groupName, string url)
    {
        return $"{groupName} grubuma katıl! Bağlantıya dokunman yeterli: {url}";
    }

    /// <summary>
    /// The project has no native share sheet, so the text goes to the clipboard for the player to
    /// paste; false tells the caller it was only copied.
    /// </summary>
    public static bool Share(string text)
    {
        GUIUtility.systemCopyBuffer = text;
        return false;
    }
}
