using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Starts the game as the host does, on a fresh device (empty persistent data), and serves files on 127.0.0.1.
public static class TestGame
{
    static readonly string root = Path.Combine(Path.GetTempPath(), "beatball-tests");

    static TestGame()
    {
        if (Directory.Exists(root))
        {
            Directory.Delete(root, true);
        }
    }

    public static string TempDir()
    {
        return Directory.CreateDirectory(Path.Combine(root, Guid.NewGuid().ToString("N"))).FullName;
    }

    public static string Boot()
    {
        string data = TempDir();
        Firebase.Analytics.FirebaseAnalytics.Logged.Clear();
        AnalyticHelper.queueData.Clear();
        Player.Boot(data);
        // The A/B group is drawn at first open; tests start in the old group unless they say otherwise.
        PlayerPrefs.SetInt("abtest_new", 0);
        return data;
    }

    // Starts the app again on the same device: every object ends and the first scene is built anew;
    // settings, when given, are what the remote settings say before the first frame.
    public static void Restart(string data, Action settings = null)
    {
        Host.Reset(data);
        Scenes.Register();
        Host.LoadScene("Main");
        if (settings != null)
        {
            settings();
        }
        Host.RunUntil(() => SongList.instance != null && RemoteFilesData.instance.IsReady());
    }

    public static string Mp3(string name)
    {
        return Path.Combine(Host.ProjectPath, "assets", name);
    }

    public static bool Logged(string name)
    {
        return Firebase.Analytics.FirebaseAnalytics.Logged.Exists(e => e.Key == name);
    }
}

// A file server on 127.0.0.1: path -> body; a missing path answers 404, and the next FailingGets downloads 503.
public sealed class TestServer : IDisposable
{
    readonly HttpListener listener = new HttpListener();
    public readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();
    public string LastModified;
    public int FailingGets;
    public readonly string Url;

    public TestServer()
    {
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        Url = "http://127.0.0.1:" + port + "/";
        listener.Prefixes.Add(Url);
        listener.Start();
        new Thread(Serve) { IsBackground = true }.Start();
    }

    public void Put(string path, string text)
    {
        Files[path] = System.Text.Encoding.UTF8.GetBytes(text);
    }

    void Serve()
    {
        while (listener.IsListening)
        {
            HttpListenerContext c;
            try { c = listener.GetContext(); } catch { return; }
            byte[] body;
            if (c.Request.HttpMethod == "GET" && FailingGets > 0)
            {
                FailingGets--;
                c.Response.StatusCode = 503;
            }
            else if (Files.TryGetValue(c.Request.Url.AbsolutePath.TrimStart('/'), out body))
            {
                if (LastModified != null) c.Response.AddHeader("Last-Modified", LastModified);
                c.Response.ContentLength64 = body.Length;
                if (c.Request.HttpMethod != "HEAD") c.Response.OutputStream.Write(body, 0, body.Length);
            }
            else
            {
                c.Response.StatusCode = 404;
            }
            c.Response.Close();
        }
    }

    public void Dispose()
    {
        listener.Stop();
    }
}
