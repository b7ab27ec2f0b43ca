// Stand-in for Unity's Application and its WWW downloads (http, https and file links).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;

namespace UnityEngine;

public static class Application
{
    public static string persistentDataPath => Path.Combine(Path.GetTempPath(), "UnityPersistentData");

    public static event Action quitting;

    public static void Quit()
    {
        quitting?.Invoke();
    }
}

public class WWWForm
{
    internal readonly Dictionary<string, string> _fields = new Dictionary<string, string>();

    public void AddField(string fieldName, string value)
    {
        _fields[fieldName] = value;
    }
}

// Downloads as it is made, so isDone is true at once.
public class WWW
{
    /// <summary>
    /// This downloads blocking, inside the constructor, unlike Unity's WWW, which downloads in the
    /// background while isDone stays false.
    /// </summary>
    public WWW(string url, WWWForm form = null)
    {
        try
        {
            Uri uri = new Uri(url);
            if (uri.IsFile)
            {
                bytes = File.ReadAllBytes(uri.LocalPath);
                return;
            }
            using HttpClient client = new HttpClient();
            HttpResponseMessage response = (form == null ? client.GetAsync(uri) : client.PostAsync(uri, new FormUrlEncodedContent(form._fields))).Result;
            if (response.IsSuccessStatusCode)
            {
                bytes = response.Content.ReadAsByteArrayAsync().Result;
            }
            else
            {
                error = (int)response.StatusCode + " " + response.ReasonPhrase;
            }
        }
        catch (Exception exception)
        {
            error = exception.GetBaseException().Message;
        }
    }

    public bool isDone => true;

    public float progress => 1f;

    public string error { get; private set; }

    public byte[] bytes { get; private set; }

    public string text => Encoding.UTF8.GetString(bytes);
}
