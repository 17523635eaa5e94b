/*
 * Holds the server addresses and adds the stored session token to outgoing web requests.
 */
using UnityEngine;
using UnityEngine.Networking;

public static class ServerConfig
{
    public const string BaseUrl = "https://www.gameserver.example";
    public const string ApiUrl = BaseUrl + "/api/";
    public const string HubUrl = BaseUrl + "/gamehub";

    public static void AddSession(UnityWebRequest request)
    {
        string token = PlayerPrefs.GetString("AccountSessionToken", string.Empty);
        // A null request or a blank token leaves the request without the header.
        if (request != null && !string.IsNullOrWhiteSpace(token))
            request.SetRequestHeader("X-Session-Token", token);
    }
}
