// Stand-in for the Unity engine (UnityEngine): objects, components, transforms, lifecycle and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine;

public class Object
{
    string objectName;
    internal bool destroyed;

    public virtual string name { get => objectName; set => objectName = value; }

    static bool Dead(Object o) => (object)o == null || o.destroyed;

    public static bool operator ==(Object a, Object b)
    {
        if ((object)a == null || (object)b == null)
            return Dead(a) && Dead(b);
        return ReferenceEquals(a, b);
    }

    public static bool operator !=(Object a, Object b) => !(a == b);
    public override bool Equals(object o) => o is Object x ? this == x : o == null && destroyed;
    public override int GetHashCode() => RuntimeHelpers.GetHashCode(this);
    public override string ToString() => name + " (" + GetType().FullName + ")";

    /// <summary>
    /// Destruction happens at once here: OnDisable and OnDestroy run, and the object compares equal
    /// to null before Destroy returns. Unity instead delays the actual destruction until after the
    /// current Update loop.
    /// </summary>
    public static void Destroy(Object o)
    {
        if (Dead(o))
            return;
        if (o is GameObject g)
        {
            g.transform.Link(null);
            Engine.Teardown(g);
        }
        else if (o is Transform)
            Debug.LogError("Can't destroy Transform component of '" + o.name + "'");
        else if (o is Component c)
            Engine.DestroyComponent(c);
        else
            o.destroyed = true;
    }

    public static void DestroyObject(Object o) => Destroy(o);

    /// <summary>
    /// Unity only honours DontDestroyOnLoad for root GameObjects or components on them, and warns
    /// otherwise. This stub instead walks up to the root and marks that whole hierarchy to be kept,
    /// with no warning.
    /// </summary>
    public static void DontDestroyOnLoad(Object o)
    {
        var g = o as GameObject ?? (o as Component)?.gameObject;
        if (g != null)
            g.transform.root.gameObject.keep = true;
    }

    public static T Instantiate<T>(T original) where T : Object => (T)Engine.Clone(original, null);
    public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Engine.Clone(original, parent);
}

public sealed class GameObject : Object
{
    internal List<Component> components = new List<Component>();
    internal bool active = true, inert, keep;
    /// <summary>
    /// A plain field here, so any string is accepted, unlike Unity, whose tag setter throws when
    /// the tag is not defined.
    /// </summary>
    public string tag = "Untagged";

    public GameObject(string name)
    {
        this.name = name;
        inert = Engine.makingAsset;
        if (!inert)
            Engine.objects.Add(this);
        transform = new Transform();
        Engine.Attach(this, transform);
    }

    public Transform transform { get; private set; }
    public GameObject gameObject => this;
    public bool activeSelf => active;
    public bool activeInHierarchy => active && (transform.parentT == null || transform.parentT.gameObject.activeInHierarchy);

    public void SetActive(bool value)
    {
        if (active == value)
            return;
        active = value;
        Engine.RefreshTree(this);
    }

    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

    public Component AddComponent(Type type)
    {
        if (type == typeof(Transform) || type == typeof(RectTransform) && transform is RectTransform)
            return transform;
        if (type == typeof(RectTransform))
        {
            var old = transform;
            var r = new RectTransform { localPosition = old.localPosition, localRotation = old.localRotation, localScale = old.localScale };
            r.go = this;
            r.parentT = old.parentT;
            if (old.parentT != null)
                old.parentT.children[old.parentT.children.IndexOf(old)] = r;
            r.children = old.children;
            foreach (var ch in r.children)
                ch.parentT = r;
            components[components.IndexOf(old)] = r;
            old.destroyed = true;
            return transform = r;
        }
        var c = (Component)Activator.CreateInstance(type, true);
        Engine.Attach(this, c);
        Engine.Refresh(c);
        return c;
    }

    public T GetComponent<T>()
    {
        foreach (var c in components)
            if (c is T t)
                return t;
        return default;
    }

    public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);
    public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();

    public T[] GetComponentsInChildren<T>(bool includeInactive = false)
    {
        var list = new List<T>();
        Collect(list, includeInactive);
        return list.ToArray();
    }

    void Collect<T>(List<T> list, bool includeInactive)
    {
        if (!includeInactive && !activeInHierarchy)
            return;
        list.AddRange(components.OfType<T>());
        foreach (var ch in transform.children)
            ch.gameObject.Collect(list, includeInactive);
    }
}

public class Component : Object
{
    internal GameObject go;
    internal bool wasActive, queued;

    public GameObject gameObject => go;
    public Transform transform => go.transform;
    public override string name { get => go.name; set => go.name = value; }
    public T GetComponent<T>() => go.GetComponent<T>();
    public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>();
    public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
    internal virtual void ActiveChanged(bool active) { }
    internal virtual void AfterCopy() { }
}

public class Behaviour : Component
{
    internal bool on = true;

    public bool enabled
    {
        get => on;
        set
        {
            if (on == value)
                return;
            on = value;
            if (this is MonoBehaviour m && wasActive)
                m.Sync();
        }
    }
}

public class MonoBehaviour : Behaviour
{
    internal bool awoken, started, live;

    internal void Sync()
    {
        if (destroyed)
            return;
        if (wasActive && !awoken)
        {
            awoken = true;
            Call("Awake");
            if (destroyed || !wasActive)
                return;
        }
        bool want = wasActive && on;
        if (want && !live)
        {
            live = true;
            Call("OnEnable");
        }
        else if (!want && live)
        {
            live = false;
            Call("OnDisable");
        }
        if (!wasActive)
            StopAllCoroutines();
    }

    internal void Call(string method, object arg = null)
    {
        var m = Engine.Method(GetType(), method);
        if (m == null)
            return;
        try
        {
            if (m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { arg }) is IEnumerator e)
                StartCoroutine(e);
        }
        catch (TargetInvocationException e)
        {
            Engine.Report(e.InnerException);
        }
    }

    public Coroutine StartCoroutine(IEnumerator routine)
    {
        if (!go.activeInHierarchy)
        {
            Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
            return null;
        }
        var c = new Coroutine { routine = routine, owner = this };
        Engine.routines.Add(c);
        Engine.Step(c);
        return c;
    }

    public void StopCoroutine(Coroutine c)
    {
        if (c != null)
            c.done = true;
    }

    public void StopAllCoroutines() => Engine.routines.Where(c => c.owner == this).ToList().ForEach(c => c.done = true);
}

public class Transform : Component
{
    internal Transform parentT;
    internal List<Transform> children = new List<Transform>();
    public Vector3 localPosition;
    public Quaternion localRotation = Quaternion.identity;
    public Vector3 localScale = Vector3.one;

    public Transform parent => parentT;
    public Transform root => parentT == null ? this : parentT.root;
    public int childCount => children.Count;
    public Transform GetChild(int index) => children[index];
    public Vector3 lossyScale => parentT == null ? localScale : Vector3.Scale(parentT.lossyScale, localScale);

    public Vector3 position
    {
        // Parent rotation is ignored here: world position is the parent's position plus the local
        // position scaled by the parent's lossy scale, whereas Unity applies the parent's rotation
        // too. E.g. a parent at the origin rotated 90° about y with a child at local (1,0,0) gives
        // about (0,0,-1) in Unity but (1,0,0) in this stub. lossyScale likewise ignores rotation.
        get => parentT == null ? localPosition : parentT.position + Vector3.Scale(parentT.lossyScale, localPosition);
        set => localPosition = parentT == null ? value : Div(value - parentT.position, parentT.lossyScale);
    }

    public Quaternion rotation
    {
        get => parentT == null ? localRotation : parentT.rotation * localRotation;
        set => localRotation = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value;
    }

    static Vector3 Div(Vector3 a, Vector3 s) => new Vector3(s.x == 0 ? 0 : a.x / s.x, s.y == 0 ? 0 : a.y / s.y, s.z == 0 ? 0 : a.z / s.z);

    public Transform Find(string path)
    {
        Transform t = this;
        foreach (var part in path.Split('/'))
        {
            t = t.children.FirstOrDefault(c => c.name == part);
            if ((object)t == null)
                return null;
        }
        return t;
    }

    public void SetParent(Transform p, bool worldPositionStays)
    {
        for (var a = p; a != null; a = a.parentT)
            if (a == this)
                return;
        Vector3 wp = position, ws = lossyScale;
        Quaternion wr = rotation;
        Link(p);
        if (worldPositionStays)
        {
            position = wp;
            rotation = wr;
            localScale = p == null ? ws : Div(ws, p.lossyScale);
        }
        Engine.RefreshTree(gameObject);
    }

    internal void Link(Transform p)
    {
        parentT?.children.Remove(this);
        parentT = p;
        p?.children.Add(this);
    }

    public void SetAsLastSibling()
    {
        if (parentT != null)
            Link(parentT);
    }

    public void Rotate(Vector3 eulers, Space relativeTo = Space.Self)
    {
        var q = Quaternion.Euler(eulers);
        if (relativeTo == Space.Self)
            localRotation = localRotation * q;
        else
            rotation = q * rotation;
    }
}

public class RectTransform : Transform
{
    /// <summary>
    /// A plain field here with no effect on position or size, unlike Unity, where setting offsetMin
    /// moves the rectangle's lower-left corner relative to its anchors.
    /// </summary>
    public Vector2 offsetMin;

    /// <summary>
    /// Read and written straight from localPosition x and y, so anchors and pivot play no part,
    /// unlike Unity, where anchoredPosition is the pivot's position relative to the anchor
    /// reference point.
    /// </summary>
    public Vector2 anchoredPosition
    {
        get => new Vector2(localPosition.x, localPosition.y);
        set => localPosition = new Vector3(value.x, value.y, localPosition.z);
    }
}

public sealed class WaitForSeconds
{
    internal float seconds;
    public WaitForSeconds(float seconds) => this.seconds = seconds;
}

public class WaitForSecondsRealtime
{
    internal float seconds;
    public WaitForSecondsRealtime(float time) => seconds = time;
}

public sealed class Coroutine
{
    internal IEnumerator routine;
    internal MonoBehaviour owner;
    internal object wait;
    internal double until;
    internal int frame;
    internal bool done;
}

public static class Debug
{
    public static void LogError(object message) => Engine.Report(new Exception(message?.ToString()));
}

static class Engine
{
    internal static List<GameObject> objects = new List<GameObject>();
    internal static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
    internal static List<Rigidbody> bodies = new List<Rigidbody>();
    internal static List<Collider> colliders = new List<Collider>();
    internal static List<Coroutine> routines = new List<Coroutine>();
    internal static List<Component> deferred = new List<Component>();
    internal static int loading;
    internal static bool makingAsset;
    static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
    static readonly Dictionary<Type, FieldInfo[]> serialFields = new Dictionary<Type, FieldInfo[]>();

    internal static void Report(Exception e)
    {
        Host.Errors.Add(e);
        Console.Error.WriteLine(e);
    }

    internal static MethodInfo Method(Type t, string name)
    {
        if (!methods.TryGetValue((t, name), out var m))
        {
            for (var k = t; m == null && k != null && k != typeof(MonoBehaviour); k = k.BaseType)
                m = k.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && x.GetParameters().Length <= 1);
            methods[(t, name)] = m;
        }
        return m;
    }

    internal static void Attach(GameObject go, Component c)
    {
        c.go = go;
        go.components.Add(c);
        if (go.inert)
            return;
        if (c is MonoBehaviour m)
            behaviours.Add(m);
        else if (c is Rigidbody b)
            bodies.Add(b);
        else if (c is Collider k)
            colliders.Add(k);
    }

    internal static void Refresh(Component c)
    {
        if (c.destroyed || c.go.inert)
            return;
        bool act = c.go.activeInHierarchy;
        if (act && !c.wasActive && loading > 0)
        {
            if (!c.queued)
            {
                c.queued = true;
                deferred.Add(c);
            }
            return;
        }
        if (act != c.wasActive)
        {
            c.wasActive = act;
            c.ActiveChanged(act);
        }
        if (c is MonoBehaviour m)
            m.Sync();
    }

    internal static void RefreshTree(GameObject go)
    {
        foreach (var c in go.components.ToArray())
            Refresh(c);
        foreach (var ch in go.transform.children.ToArray())
            RefreshTree(ch.gameObject);
    }

    internal static void FlushDeferred()
    {
        for (int i = 0; i < deferred.Count; i++)
        {
            deferred[i].queued = false;
            Refresh(deferred[i]);
        }
        deferred.Clear();
    }

    static void Subtree(GameObject go, List<GameObject> list)
    {
        list.Add(go);
        foreach (var ch in go.transform.children)
            Subtree(ch.gameObject, list);
    }

    internal static void Teardown(GameObject root)
    {
        var all = new List<GameObject>();
        Subtree(root, all);
        foreach (var m in all.SelectMany(g => g.components.OfType<MonoBehaviour>()).ToArray())
        {
            if (m.live)
            {
                m.live = false;
                m.Call("OnDisable");
            }
            m.StopAllCoroutines();
        }
        foreach (var m in all.SelectMany(g => g.components.OfType<MonoBehaviour>()).ToArray())
            if (m.awoken)
                m.Call("OnDestroy");
        foreach (var g in all)
        {
            foreach (var c in g.components)
                Forget(c);
            g.destroyed = true;
            objects.Remove(g);
        }
    }

    internal static void DestroyComponent(Component c)
    {
        if (c is MonoBehaviour m)
        {
            if (m.live)
            {
                m.live = false;
                m.Call("OnDisable");
            }
            m.StopAllCoroutines();
            if (m.awoken)
                m.Call("OnDestroy");
        }
        c.go.components.Remove(c);
        Forget(c);
    }

    static void Forget(Component c)
    {
        c.destroyed = true;
        if (c is MonoBehaviour m)
            behaviours.Remove(m);
        else if (c is Rigidbody b)
            bodies.Remove(b);
        else if (c is Collider k)
            colliders.Remove(k);
    }

    internal static void Step(Coroutine c)
    {
        c.frame = Time.frameCount;
        object y;
        try
        {
            if (!c.routine.MoveNext())
            {
                c.done = true;
                return;
            }
            y = c.routine.Current;
        }
        catch (Exception e)
        {
            Report(e);
            c.done = true;
            return;
        }
        c.wait = y;
        if (y is WaitForSeconds w)
            c.until = Time.now + w.seconds;
        else if (y is WaitForSecondsRealtime r)
            c.until = Time.real + r.seconds;
        else if (y is IEnumerator e)
            c.wait = c.owner.StartCoroutine(e);
    }

    static bool Ready(Coroutine c) => c.wait switch
    {
        WaitForSeconds _ => Time.now >= c.until - 1e-6,
        WaitForSecondsRealtime _ => Time.real >= c.until - 1e-6,
        WWW w => w.isDone,
        Coroutine n => n.done,
        _ => true
    };

    internal static void RunCoroutines()
    {
        foreach (var c in routines.ToArray())
        {
            if (c.done)
                continue;
            if (c.owner.destroyed || !c.owner.go.activeInHierarchy)
                c.done = true;
            else if (c.frame != Time.frameCount && Ready(c))
                Step(c);
        }
        routines.RemoveAll(c => c.done);
    }

    internal static void StartPass()
    {
        for (bool again = true; again;)
        {
            again = false;
            foreach (var m in behaviours.ToArray())
                if (!m.destroyed && m.live && !m.started)
                {
                    m.started = true;
                    m.Call("Start");
                    again = true;
                }
        }
    }

    internal static void CallAll(string method, bool startedOnly = true, object arg = null)
    {
        foreach (var m in behaviours.ToArray())
            if (!m.destroyed && (startedOnly ? m.live && m.started : m.awoken && m.wasActive))
                m.Call(method, arg);
    }

    internal static Object Clone(Object original, Transform parent)
    {
        if ((object)original == null)
            throw new ArgumentException("The Object you want to instantiate is null.");
        if (original is Material mat)
            return new Material(mat);
        // Only GameObjects, Components and Materials can be instantiated in this stub; anything
        // else, such as a ScriptableObject, throws NotSupportedException, whereas Unity can
        // instantiate any Object.
        var src = original as GameObject ?? (original as Component)?.gameObject ?? throw new NotSupportedException("Instantiate of " + original.GetType());
        var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
        var pairs = new List<(Component, Component)>();
        bool making = makingAsset;
        makingAsset = false;
        GameObject root;
        try
        {
            root = CloneTree(src, map, pairs);
        }
        finally
        {
            makingAsset = making;
        }
        root.name = src.name + "(Clone)";
        foreach (var (a, b) in pairs)
            CopyFields(a, b, map);
        Transform rt = root.transform, st = src.transform;
        if (parent == null)
        {
            rt.localPosition = st.position;
            rt.localRotation = st.rotation;
            rt.localScale = st.lossyScale;
        }
        else
            rt.Link(parent);
        RefreshTree(root);
        return original is Component oc ? (Object)map[oc] : root;
    }

    static GameObject CloneTree(GameObject src, Dictionary<object, object> map, List<(Component, Component)> pairs)
    {
        var go = new GameObject(src.name) { active = src.active, tag = src.tag };
        if (src.transform is RectTransform)
            go.AddComponent<RectTransform>();
        map[src] = go;
        foreach (var c in src.components)
        {
            var n = c is Transform ? go.transform : (Component)Activator.CreateInstance(c.GetType(), true);
            if (!(c is Transform))
                Attach(go, n);
            map[c] = n;
            pairs.Add((c, n));
        }
        go.transform.localPosition = src.transform.localPosition;
        go.transform.localRotation = src.transform.localRotation;
        go.transform.localScale = src.transform.localScale;
        foreach (var ch in src.transform.children)
            CloneTree(ch.gameObject, map, pairs).transform.Link(go.transform);
        return go;
    }

    static void CopyFields(Component a, Component b, Dictionary<object, object> map)
    {
        bool script = a is MonoBehaviour;
        if (a is Behaviour ab)
            ((Behaviour)b).on = ab.on;
        for (var t = a.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Transform); t = t.BaseType)
            foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                if (!script || Serialized(f))
                    f.SetValue(b, Copy(f.GetValue(a), map, 0));
        b.AfterCopy();
    }

    static bool Serialized(FieldInfo f) => !f.IsStatic && !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute))
        && (f.IsPublic || f.IsDefined(typeof(SerializeField))) && SerialType(f.FieldType);

    static bool SerialType(Type t)
    {
        if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
            return true;
        if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract)
            return false;
        if (t.IsArray || t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
        {
            var e = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
            return (!t.IsArray || t.GetArrayRank() == 1) && !e.IsArray && !e.IsGenericType && SerialType(e);
        }
        if (t.IsGenericType)
            return false;
        if (t.Namespace == "UnityEngine")
            return t.IsValueType || t.IsDefined(typeof(SerializableAttribute), false);
        return t.IsDefined(typeof(SerializableAttribute), false) && !(t.Namespace ?? "").StartsWith("System");
    }

    static object Copy(object v, Dictionary<object, object> map, int depth)
    {
        switch (v)
        {
            case null:
                return null;
            case Object o:
                return map.TryGetValue(o, out var n) ? n : o;
            case string _:
                return v;
            case Array a:
                var arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++)
                    arr.SetValue(Copy(a.GetValue(i), map, depth + 1), i);
                return arr;
            case IList l when v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>):
                var list = (IList)Activator.CreateInstance(v.GetType());
                foreach (var x in l)
                    list.Add(Copy(x, map, depth + 1));
                return list;
        }
        var t = v.GetType();
        if (t.IsPrimitive || t.IsEnum || depth > 10 || !SerialType(t))
            return v;
        var fields = Fields(t);
        if (t.IsValueType && fields.All(f => f.FieldType.IsPrimitive || f.FieldType.IsEnum))
            return v;
        var r = t.IsValueType ? v : t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null
            ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
        foreach (var f in fields)
            f.SetValue(r, Copy(f.GetValue(v), map, depth + 1));
        return r;
    }

    static FieldInfo[] Fields(Type t)
    {
        if (!serialFields.TryGetValue(t, out var fs))
        {
            var list = new List<FieldInfo>();
            for (var k = t; k != null && k != typeof(object) && k != typeof(ValueType); k = k.BaseType)
                list.AddRange(k.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).Where(Serialized));
            serialFields[t] = fs = list.ToArray();
        }
        return fs;
    }
}
