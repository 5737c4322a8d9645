// Stand-in for the Unity engine (UnityEngine): Resources, TextAsset, Material, Texture2D, Sprite and WWW.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using StbImageSharp;

namespace UnityEngine;

public static class Resources
{
    internal static Dictionary<string, Object> cache = new Dictionary<string, Object>();
    static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();

    public static Object Load(string path) => Load(path, typeof(Object));
    public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

    public static Object Load(string path, Type systemTypeInstance)
    {
        var dir = Path.Combine(Host.ProjectPath, "Resources");
        var parts = path.Split('/');
        for (int i = 0; i < parts.Length - 1 && dir != null; i++)
            dir = Directory.Exists(dir) ? Match(Directory.GetDirectories(dir), parts[i]) : null;
        if (dir == null || !Directory.Exists(dir))
            return null;
        foreach (var f in Directory.GetFiles(dir).Where(f => Path.GetFileNameWithoutExtension(f).Equals(parts[parts.Length - 1], StringComparison.OrdinalIgnoreCase)).OrderBy(f => f, StringComparer.Ordinal))
        {
            var key = f + "|" + systemTypeInstance.FullName;
            if (!cache.TryGetValue(key, out var a))
                cache[key] = a = Asset(f, systemTypeInstance);
            if (a != null)
                return a;
        }
        return null;
    }

    static string Match(string[] dirs, string name) =>
        dirs.FirstOrDefault(d => Path.GetFileName(d) == name) ?? dirs.FirstOrDefault(d => Path.GetFileName(d).Equals(name, StringComparison.OrdinalIgnoreCase));

    static Object Asset(string file, Type type)
    {
        string name = Path.GetFileNameWithoutExtension(file);
        Object a;
        switch (Path.GetExtension(file).ToLowerInvariant())
        {
            case ".txt":
            case ".csv":
            case ".json":
            case ".xml":
            case ".bytes":
                a = new TextAsset(File.ReadAllBytes(file));
                break;
            case ".prefab":
                a = Prefab(file, name);
                break;
            case ".mat":
                var m = new Material();
                foreach (var line in File.ReadAllLines(file).Where(l => l.Trim().Length > 0))
                {
                    // Material files here are lines of four comma-separated floats, each replacing
                    // the colour, so the last line wins; Unity reads its own serialized .mat
                    // format.
                    var n = line.Split(',').Select(x => float.Parse(x, CultureInfo.InvariantCulture)).ToArray();
                    m.color = new Color(n[0], n[1], n[2], n[3]);
                }
                a = m;
                break;
            case ".png":
            case ".jpg":
            case ".jpeg":
                var tex = Texture2D.Decode(File.ReadAllBytes(file));
                if (tex == null)
                    return null;
                tex.name = name;
                // Any png or jpg loads as a Sprite when a Sprite is asked for; in Unity that needs
                // the texture imported as a sprite.
                a = type == typeof(Sprite) ? Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f)) : tex;
                break;
            default:
                return null;
        }
        a.name = name;
        if (type.IsInstanceOfType(a))
            return a;
        if (a is GameObject g && typeof(Component).IsAssignableFrom(type))
            return g.GetComponent(type);
        return null;
    }

    static GameObject Prefab(string file, string name)
    {
        Engine.makingAsset = true;
        try
        {
            var root = new GameObject(name);
            var sets = new List<Action>();
            foreach (var line in File.ReadAllLines(file).Select(l => l.Trim()).Where(l => l.Length > 0))
            {
                int eq = line.IndexOf('=');
                if (eq >= 0)
                {
                    var spec = line.Substring(0, eq).Trim();
                    var child = line.Substring(eq + 1).Trim().TrimStart('@');
                    int dot = spec.LastIndexOf('.');
                    var comp = root.GetComponent(FindType(spec.Substring(0, dot)));
                    sets.Add(() => SetMember(comp, spec.Substring(dot + 1), child, root));
                    continue;
                }
                int colon = line.IndexOf(':');
                var go = colon < 0 ? root : Child(root, line.Substring(0, colon).Trim());
                go.AddComponent(FindType(line.Substring(colon + 1).Trim()));
            }
            foreach (var s in sets)
                s();
            return root;
        }
        finally
        {
            Engine.makingAsset = false;
        }
    }

    static GameObject Child(GameObject root, string name)
    {
        var t = root.transform.Find(name);
        if ((object)t == null)
        {
            t = new GameObject(name).transform;
            t.Link(root.transform);
        }
        return t.gameObject;
    }

    static Type FindType(string name)
    {
        if (!types.TryGetValue(name, out var t))
        {
            var all = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a =>
            {
                try { return a.GetTypes(); }
                catch (ReflectionTypeLoadException e) { return e.Types.Where(x => x != null).ToArray(); }
            }).ToArray();
            t = all.FirstOrDefault(x => x.FullName == name);
            types[name] = t ?? throw new InvalidOperationException("Prefab: no component type named '" + name + "'");
        }
        return t;
    }

    static void SetMember(Component c, string member, string child, GameObject root)
    {
        const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        for (var t = c.GetType(); t != null; t = t.BaseType)
        {
            if (t.GetField(member, flags) is FieldInfo f)
            {
                f.SetValue(c, root.transform.Find(child)?.gameObject.GetComponent(f.FieldType));
                return;
            }
        }
        throw new InvalidOperationException("Prefab: no member '" + member + "' on " + c.GetType());
    }
}

public class TextAsset : Object
{
    readonly byte[] data;

    internal TextAsset(byte[] bytes) => data = bytes;
    public string text => Decode(data);

    internal static string Decode(byte[] b)
    {
        var s = Encoding.UTF8.GetString(b);
        return s.Length > 0 && s[0] == '\uFEFF' ? s.Substring(1) : s;
    }
}

public class Material : Object
{
    readonly Dictionary<string, Color> colors = new Dictionary<string, Color> { ["_Color"] = Color.white };

    /// <summary>
    /// Unity's Material constructors take a Shader or a Material; this parameterless one gives a
    /// white _Color.
    /// </summary>
    public Material() => name = "Default-Material";

    public Material(Material source)
    {
        name = source.name;
        colors = new Dictionary<string, Color>(source.colors);
    }

    public Color color { get => colors["_Color"]; set => SetColor("_Color", value); }
    public void SetColor(string name, Color value) => colors[name] = value;
}

public class Texture2D : Object
{
    readonly Color[] px;

    public Texture2D(int width, int height)
    {
        this.width = width;
        this.height = height;
        px = new Color[width * height];
    }

    public int width { get; }
    public int height { get; }

    public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
    {
        var r = new Color[blockWidth * blockHeight];
        for (int j = 0; j < blockHeight; j++)
            Array.Copy(px, (y + j) * width + x, r, j * blockWidth, blockWidth);
        return r;
    }

    public void SetPixel(int x, int y, Color color)
    {
        if (x >= 0 && y >= 0 && x < width && y < height)
            px[y * width + x] = color;
    }

    /// <summary>
    /// Does nothing here; Unity's Apply uploads the pixel changes to the GPU.
    /// </summary>
    public void Apply() { }

    internal static Texture2D Decode(byte[] data)
    {
        ImageResult img;
        try
        {
            img = ImageResult.FromMemory(data, ColorComponents.RedGreenBlueAlpha);
        }
        catch
        {
            return null;
        }
        var t = new Texture2D(img.Width, img.Height);
        for (int y = 0; y < img.Height; y++)
            for (int x = 0; x < img.Width; x++)
            {
                int i = ((img.Height - 1 - y) * img.Width + x) * 4;
                t.px[y * img.Width + x] = new Color(img.Data[i] / 255f, img.Data[i + 1] / 255f, img.Data[i + 2] / 255f, img.Data[i + 3] / 255f);
            }
        return t;
    }
}

public class Sprite : Object
{
    public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
    {
        if (texture == null || rect.x < 0 || rect.y < 0 || rect.x + rect.width > texture.width || rect.y + rect.height > texture.height)
            throw new ArgumentException("Could not create sprite (" + rect.x + ", " + rect.y + ", " + rect.width + ", " + rect.height + ") from a "
                + (texture == null ? "null" : texture.width + "x" + texture.height) + " texture.");
        // The sprite keeps no texture, rect or pivot, and its name is empty; a Unity Sprite
        // exposes all three.
        return new Sprite { name = "" };
    }
}

public class WWW : IDisposable
{
    static readonly HttpClient client = new HttpClient();
    static readonly List<Task> pending = new List<Task>();
    readonly CancellationTokenSource cts = new CancellationTokenSource();
    volatile bool done;
    volatile float prog;
    byte[] data;
    string err;

    public WWW(string url)
    {
        this.url = url;
        if (url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
        {
            pending.Add(Task.Run(Fetch));
            return;
        }
        string path = url;
        if (url.StartsWith("jar:file://"))
        {
            path = url.Substring(11);
            int i = path.IndexOf("!/");
            if (i >= 0)
                path = Path.Combine(path.Substring(0, i), path.Substring(i + 2));
        }
        else if (url.StartsWith("file://"))
            path = Uri.UnescapeDataString(url.Substring(7));
        if (File.Exists(path))
            data = File.ReadAllBytes(path);
        else
            err = "Couldn't open file " + path;
        done = true;
    }

    async Task Fetch()
    {
        try
        {
            using var resp = await client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, cts.Token);
            long? len = resp.Content.Headers.ContentLength;
            using var s = await resp.Content.ReadAsStreamAsync(cts.Token);
            var ms = new MemoryStream();
            var buf = new byte[65536];
            int n;
            while ((n = await s.ReadAsync(buf, 0, buf.Length, cts.Token)) > 0)
            {
                ms.Write(buf, 0, n);
                if (len > 0)
                    prog = (float)ms.Length / len.Value;
            }
            data = ms.ToArray();
            if (!resp.IsSuccessStatusCode)
                err = (int)resp.StatusCode + " " + System.Text.RegularExpressions.Regex.Replace(resp.StatusCode.ToString(), "(?<=[a-z])(?=[A-Z])", " ");
        }
        catch (Exception e)
        {
            err = e.Message;
        }
        finally
        {
            done = true;
        }
    }

    internal static void WaitPending(float dt)
    {
        pending.RemoveAll(t => t.IsCompleted);
        if (pending.Count > 0)
            Task.WaitAny(pending.ToArray(), TimeSpan.FromSeconds(dt));
    }

    public string url { get; }
    public bool isDone => done;
    public float progress => done ? 1f : prog;
    public string error => done ? err : null;
    public byte[] bytes => done && data != null ? data : new byte[0];
    public string text => TextAsset.Decode(bytes);
    /// <summary>
    /// Undecodable bytes give a blank 8x8 texture here; Unity gives an 8x8 question-mark image.
    /// </summary>
    public Texture2D texture => Texture2D.Decode(bytes) ?? new Texture2D(8, 8);
    public void Dispose() => cts.Cancel();
}
