// Stand-in for the Unity engine (UnityEngine): the host side (frame loop, finger, scenes) and Time, Input, Screen, Application, PlayerPrefs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine;

public static class Host
{
    public static string ProjectPath = FindProject();
    public static List<string> OpenedUrls = new List<string>();
    public static List<Exception> Errors = new List<Exception>();
    static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
    internal static string pendingScene;

    static string FindProject()
    {
        for (var d = new DirectoryInfo(AppContext.BaseDirectory); d != null; d = d.Parent)
            if (Directory.Exists(Path.Combine(d.FullName, "Resources")))
                return d.FullName;
        return AppContext.BaseDirectory;
    }

    public static void Reset(string persistentDataPath = null)
    {
        foreach (var g in Engine.objects.ToArray())
            if (!g.destroyed && g.transform.parentT == null)
                Object.Destroy(g);
        Engine.objects.Clear();
        Engine.behaviours.Clear();
        Engine.bodies.Clear();
        Engine.colliders.Clear();
        Engine.routines.Clear();
        Engine.deferred.Clear();
        Engine.loading = 0;
        pendingScene = null;
        Time.Reset();
        Input.Reset();
        Physics.Reset();
        Screen.width = 720;
        Application.targetFrameRate = -1;
        Application.systemLanguage = SystemLanguage.English;
        Application.persistentDataPath = persistentDataPath ?? Path.Combine(Path.GetTempPath(), "standin-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Application.persistentDataPath);
        Application.dataPath = ProjectPath;
        Application.streamingAssetsPath = Path.Combine(ProjectPath, "assets");
        PlayerPrefs.Load();
        Resources.cache.Clear();
        OpenedUrls.Clear();
        Errors.Clear();
    }

    public static void RegisterScene(string name, Action build) => scenes[name] = build;
    internal static bool HasScene(string name) => scenes.ContainsKey(name);

    public static void LoadScene(string name)
    {
        if (!scenes.TryGetValue(name, out var build))
            throw new ArgumentException("Scene '" + name + "' is not registered");
        pendingScene = null;
        foreach (var g in Engine.objects.ToArray())
            if (!g.destroyed && g.transform.parentT == null && !g.keep)
                Object.Destroy(g);
        Engine.loading++;
        try
        {
            build();
        }
        finally
        {
            if (--Engine.loading == 0)
                Engine.FlushDeferred();
        }
    }

    public static void Frame()
    {
        const float dt = 1f / 60f;
        WWW.WaitPending(dt);
        Time.Advance(dt);
        Input.BeginFrame();
        Engine.StartPass();
        if (pendingScene != null)
            LoadScene(pendingScene);
        Engine.StartPass();
        Physics.Step(Time.deltaTime);
        Engine.CallAll("Update");
        Engine.RunCoroutines();
        Input.EndFrame();
    }

    public static void Run(float seconds)
    {
        for (int i = (int)Math.Round(seconds / (1f / 60f)); i > 0; i--)
            Frame();
    }

    public static bool RunUntil(Func<bool> done, float maxSeconds = 30f)
    {
        for (float t = 0; !done(); t += 1f / 60f)
        {
            if (t >= maxSeconds)
                return false;
            Frame();
        }
        return true;
    }

    public static void Press(float x, float y)
    {
        Input.mousePosition = new Vector3(x, y, 0);
        Input.held = Input.pendingDown = true;
    }

    public static void Move(float x, float y) => Input.mousePosition = new Vector3(x, y, 0);

    public static void Release()
    {
        Input.held = false;
        Input.pendingUp = true;
    }

    public static void Pause(bool paused) => Engine.CallAll("OnApplicationPause", false, paused);
}

public static class Time
{
    internal static double now, real;
    public static float time => (float)now;
    public static float deltaTime { get; private set; }
    public static float realtimeSinceStartup => (float)real;
    public static int frameCount { get; private set; }
    public static float timeScale { get; set; } = 1f;

    internal static void Advance(float dt)
    {
        frameCount++;
        // Real time grows by the fixed step Host.Frame passes, 1/60 s, not by the wall clock as
        // Unity's realtimeSinceStartup does.
        real += dt;
        deltaTime = dt * timeScale;
        now += deltaTime;
    }

    internal static void Reset()
    {
        now = real = 0;
        deltaTime = 0;
        frameCount = 0;
        timeScale = 1f;
    }
}

public static class Input
{
    internal static bool held, down, up, pendingDown, pendingUp;
    public static bool multiTouchEnabled { get; set; } = true;
    public static Vector3 mousePosition { get; internal set; }
    /// <summary>
    /// Only button 0 can read as pressed; Unity also reports the right and middle buttons.
    /// </summary>
    public static bool GetMouseButton(int button) => button == 0 && held;
    public static bool GetMouseButtonDown(int button) => button == 0 && down;
    public static bool GetMouseButtonUp(int button) => button == 0 && up;

    internal static void BeginFrame()
    {
        down = pendingDown;
        up = pendingUp;
        pendingDown = pendingUp = false;
    }

    internal static void EndFrame() => down = up = false;

    internal static void Reset()
    {
        held = down = up = pendingDown = pendingUp = false;
        mousePosition = Vector3.zero;
        multiTouchEnabled = true;
    }
}

public static class Screen
{
    /// <summary>
    /// Settable here, unlike Unity, where Screen.width is read-only.
    /// </summary>
    public static int width { get; set; } = 720;
}

public static class Application
{
    static string persistent, data, streaming;
    public static int targetFrameRate { get; set; } = -1;
    /// <summary>
    /// Fixed values here; Unity takes the identifier and version from the build settings.
    /// </summary>
    public static string identifier { get; } = "com.example.beatball";
    public static string version { get; } = "1.0";
    /// <summary>
    /// Settable here; in Unity systemLanguage is read-only and comes from the device.
    /// </summary>
    public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;

    /// <summary>
    /// Unity's persistentDataPath is read-only; here a fresh temporary folder is made on first read
    /// unless a path was set.
    /// </summary>
    public static string persistentDataPath
    {
        get
        {
            if (persistent == null)
                Directory.CreateDirectory(persistent = Path.Combine(Path.GetTempPath(), "standin-" + Guid.NewGuid().ToString("N")));
            return persistent;
        }
        set => persistent = value;
    }

    public static string dataPath { get => data ?? Host.ProjectPath; set => data = value; }
    public static string streamingAssetsPath { get => streaming ?? Path.Combine(Host.ProjectPath, "assets"); set => streaming = value; }
    /// <summary>
    /// Records the URL instead of opening it as Unity does.
    /// </summary>
    public static void OpenURL(string url) => Host.OpenedUrls.Add(url);
}

public static class PlayerPrefs
{
    static Dictionary<string, string> data;
    static string file;

    static Dictionary<string, string> D
    {
        get
        {
            if (data == null)
                Load();
            return data;
        }
    }

    internal static void Load()
    {
        file = Path.Combine(Application.persistentDataPath, "playerprefs.json");
        data = File.Exists(file) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file)) : new Dictionary<string, string>();
    }

    static void Set(string key, string value)
    {
        D[key] = value;
        // Every change is written to disk at once; Unity writes PlayerPrefs on Save or when the
        // application quits.
        Save();
    }

    static string Get(string key, char kind) => D.TryGetValue(key, out var v) && v[0] == kind ? v.Substring(2) : null;

    public static void SetInt(string key, int value) => Set(key, "i:" + value.ToString(CultureInfo.InvariantCulture));
    public static void SetFloat(string key, float value) => Set(key, "f:" + value.ToString("R", CultureInfo.InvariantCulture));
    public static void SetString(string key, string value) => Set(key, "s:" + value);
    public static int GetInt(string key, int defaultValue = 0) => Get(key, 'i') is string v ? int.Parse(v, CultureInfo.InvariantCulture) : defaultValue;
    public static float GetFloat(string key, float defaultValue = 0f) => Get(key, 'f') is string v ? float.Parse(v, CultureInfo.InvariantCulture) : defaultValue;
    public static string GetString(string key, string defaultValue = "") => Get(key, 's') ?? defaultValue;
    public static bool HasKey(string key) => D.ContainsKey(key);

    public static void DeleteKey(string key)
    {
        if (D.Remove(key))
            Save();
    }

    public static void Save()
    {
        var d = D;
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        File.WriteAllText(file, JsonSerializer.Serialize(d));
    }
}
