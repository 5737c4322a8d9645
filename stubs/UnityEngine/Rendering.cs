// Stand-in for the Unity engine (UnityEngine): renderers, lights, text meshes, animation and particle systems (state only, no drawing).
using System;

namespace UnityEngine;

public class Renderer : Behaviour
{
    Material shared;
    bool owned;

    public Material material
    {
        get
        {
            if (!owned)
            {
                shared = shared == null ? new Material() : new Material(shared) { name = shared.name + " (Instance)" };
                owned = true;
            }
            return shared;
        }
        set
        {
            shared = value;
            owned = false;
        }
    }

    internal override void AfterCopy() => owned = false;
}

public class MeshRenderer : Renderer { }

public class SpriteRenderer : Renderer
{
    public Color color = Color.white;
}

public class Light : Behaviour
{
    public float range = 10f;
    public Color color = Color.white;
}

public class TextMesh : Component
{
    public string text = "";
}

public class CanvasRenderer : Component
{
    /// <summary>
    /// Does nothing, so no alpha is kept; in Unity this sets the alpha the renderer draws with.
    /// </summary>
    public void SetAlpha(float alpha) { }
}

public class Animator : Behaviour
{
    /// <summary>
    /// Plays nothing and keeps no state, unlike Unity's Animator, which switches to the named
    /// state.
    /// </summary>
    public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) { }
}

public class Animation : Behaviour
{
    /// <summary>
    /// Always returns true, whereas Unity returns false when there is no default clip to play.
    /// </summary>
    public bool Play() => true;
}

public class ParticleSystem : Component
{
    bool playing;
    internal int maxParticles = 1000;
    internal MinMaxCurve startLifetime = 5f, rateOverTime = 10f, rateOverDistance = 0f, size = 1f;
    internal MinMaxGradient color = new MinMaxGradient(new Gradient());
    internal float radius = 1f;

    public bool isPlaying => playing && !destroyed && go.activeInHierarchy;
    public MainModule main => new MainModule { ps = this };
    public EmissionModule emission => new EmissionModule { ps = this };
    public SizeOverLifetimeModule sizeOverLifetime => new SizeOverLifetimeModule { ps = this };
    public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule { ps = this };
    public ShapeModule shape => new ShapeModule { ps = this };
    public void Play() => Each(p => p.playing = true);
    public void Stop() => Each(p => p.playing = false);
    public void Clear() { }

    void Each(Action<ParticleSystem> a)
    {
        foreach (var p in GetComponentsInChildren<ParticleSystem>(true))
            a(p);
    }

    internal override void ActiveChanged(bool active) => playing = active;

    public struct MainModule
    {
        internal ParticleSystem ps;
        public int maxParticles { get => ps.maxParticles; set => ps.maxParticles = value; }
        public MinMaxCurve startLifetime { get => ps.startLifetime; set => ps.startLifetime = value; }
    }

    public struct EmissionModule
    {
        internal ParticleSystem ps;
        public MinMaxCurve rateOverTime { get => ps.rateOverTime; set => ps.rateOverTime = value; }
        public MinMaxCurve rateOverDistance { get => ps.rateOverDistance; set => ps.rateOverDistance = value; }
    }

    public struct SizeOverLifetimeModule
    {
        internal ParticleSystem ps;
        public MinMaxCurve size { get => ps.size; set => ps.size = value; }
    }

    public struct ColorOverLifetimeModule
    {
        internal ParticleSystem ps;
        public MinMaxGradient color { get => ps.color; set => ps.color = value; }
    }

    public struct ShapeModule
    {
        internal ParticleSystem ps;
        public float radius { get => ps.radius; set => ps.radius = value; }
    }

    public struct MinMaxCurve
    {
        public float constant;

        public MinMaxCurve(float constant) => this.constant = constant;

        /// <summary>
        /// Here curveMultiplier is the same field as constant; in Unity they are separate values.
        /// </summary>
        public float curveMultiplier { get => constant; set => constant = value; }
        public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
    }

    public struct MinMaxGradient
    {
        public Gradient gradient;

        public MinMaxGradient(Gradient gradient) => this.gradient = gradient;
    }
}
