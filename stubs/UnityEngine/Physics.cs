// Stand-in for the Unity engine (UnityEngine): gravity, rigidbodies, sphere and box colliders, collision and trigger messages.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine;

public static class Physics
{
    public static Vector3 gravity { get; set; } = new Vector3(0, -9.81f, 0);
    static HashSet<(Collider, Collider)> contacts = new HashSet<(Collider, Collider)>();

    internal static void Reset()
    {
        gravity = new Vector3(0, -9.81f, 0);
        contacts.Clear();
    }

    static bool Live(Component c) => !c.destroyed && c.go.activeInHierarchy && (!(c is Behaviour b) || b.enabled);

    /// <summary>
    /// Only Enter messages are sent, and only for a body's sphere colliders touching sphere or box
    /// colliders; Unity also sends Stay and Exit messages and handles other shapes.
    /// </summary>
    internal static void Step(float dt)
    {
        if (dt <= 0)
            return;
        var bodies = Engine.bodies.Where(Live).ToArray();
        foreach (var b in bodies)
        {
            if (b.useGravity)
                b.velocity += gravity * dt;
            b.transform.position += b.velocity * dt;
        }
        var now = new HashSet<(Collider, Collider)>();
        foreach (var b in bodies)
        {
            foreach (var s in b.go.components.OfType<SphereCollider>().ToArray())
            {
                foreach (var c in Engine.colliders.ToArray())
                {
                    if (c.go == b.go || now.Contains((c, s)) || !Live(s) || !Live(c) || !Touch(s, c, b))
                        continue;
                    now.Add((s, c));
                    if (contacts.Contains((s, c)))
                        continue;
                    if (s.isTrigger || c.isTrigger)
                    {
                        Send(s.go, "OnTriggerEnter", c);
                        Send(c.go, "OnTriggerEnter", s);
                    }
                    else
                    {
                        Send(s.go, "OnCollisionEnter", new Collision { collider = c });
                        Send(c.go, "OnCollisionEnter", new Collision { collider = s });
                    }
                }
            }
        }
        contacts = now;
    }

    static void Send(GameObject go, string method, object arg)
    {
        foreach (var m in go.components.OfType<MonoBehaviour>().ToArray())
            if (!m.destroyed && m.awoken)
                m.Call(method, arg);
    }

    static bool Touch(SphereCollider s, Collider c, Rigidbody body)
    {
        Vector3 p = s.transform.position, sc = s.transform.lossyScale;
        float r = s.radius * Mathf.Max(Mathf.Abs(sc.x), Mathf.Max(Mathf.Abs(sc.y), Mathf.Abs(sc.z)));
        // Solid spheres that overlap are reported but not pushed apart here, whereas Unity's
        // solver also separates them.
        if (c is SphereCollider o)
        {
            Vector3 os = o.transform.lossyScale;
            float or = o.radius * Mathf.Max(Mathf.Abs(os.x), Mathf.Max(Mathf.Abs(os.y), Mathf.Abs(os.z)));
            return Vector3.Distance(p, o.transform.position) <= r + or + 1e-4f;
        }
        if (!(c is BoxCollider box))
            return false;
        Vector3 bc = box.transform.position, ls = box.transform.lossyScale;
        var h = new Vector3(Mathf.Abs(box.size.x * ls.x), Mathf.Abs(box.size.y * ls.y), Mathf.Abs(box.size.z * ls.z)) / 2;
        var q = new Vector3(Mathf.Clamp(p.x, bc.x - h.x, bc.x + h.x), Mathf.Clamp(p.y, bc.y - h.y, bc.y + h.y), Mathf.Clamp(p.z, bc.z - h.z, bc.z + h.z));
        if ((p - q).sqrMagnitude > (r + 1e-4f) * (r + 1e-4f))
            return false;
        if (s.isTrigger || c.isTrigger)
            return true;
        Vector3 v = body.velocity, d = p - bc, move = Vector3.zero;
        if (d.y >= 0)
        {
            move.y = bc.y + h.y + r - p.y;
            v.y = Mathf.Max(v.y, 0);
        }
        else
        {
            float px = h.x + r - Mathf.Abs(d.x), py = h.y + r + d.y, pz = h.z + r - Mathf.Abs(d.z);
            if (py <= px && py <= pz)
            {
                move.y = -py;
                v.y = Mathf.Min(v.y, 0);
            }
            else if (px <= pz)
            {
                move.x = Math.Sign(d.x) * px;
                v.x = 0;
            }
            else
            {
                move.z = Math.Sign(d.z) * pz;
                v.z = 0;
            }
        }
        body.transform.position += move;
        body.velocity = v;
        return true;
    }
}

public class Rigidbody : Component
{
    public Vector3 velocity;
    public bool useGravity = true;
}

public class Collider : Behaviour
{
    public bool isTrigger;
}

public class BoxCollider : Collider
{
    public Vector3 size = Vector3.one;
}

public class SphereCollider : Collider
{
    public float radius = 0.5f;
}

/// <summary>
/// Holds only the other collider, whereas Unity's Collision also gives contact points and relative
/// velocity.
/// </summary>
public class Collision
{
    public Collider collider { get; internal set; }
    public GameObject gameObject => collider.gameObject;
    public Transform transform => collider.transform;
}
