using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using SimpleJSON;
using UnityEngine;

public delegate void NetworkErrorRes();

public class NetworkManager
{
    private static readonly HttpClient client = new HttpClient();

    /// <summary>
    /// The server's base URL: SCORE_SERVER_URL, by default on localhost
    /// </summary>
    static string baseUrl
    {
        get { return Environment.GetEnvironmentVariable("SCORE_SERVER_URL") ?? "http://localhost:5080/"; }
    }

    /// <summary>
    /// Posts the form to the server; calls callback with the answer, or onError where the server can't be reached or answers with an HTTP error
    /// </summary>
    public static void callServerPost(string path, WWWForm form, Action<string> callback, NetworkErrorRes onError)
    {
        ByteArrayContent content = new ByteArrayContent(form.data);
        content.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");
        string res;
        try
        {
            HttpResponseMessage response = client.Send(new HttpRequestMessage(HttpMethod.Post, baseUrl + path) { Content = content });
            response.EnsureSuccessStatusCode();
            res = new StreamReader(response.Content.ReadAsStream()).ReadToEnd();
        }
        catch (HttpRequestException)
        {
            onError?.Invoke();
            return;
        }
        callback(res);
    }

    /// <summary>
    /// The server's error message, or null
    /// </summary>
    public static string checkError(JSONNode jsonNode)
    {
        return jsonNode["Error"];
    }
}
