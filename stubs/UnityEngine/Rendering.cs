// Stand-in for the Unity engine (UnityEngine): renderers, lights, text meshes, animation and particle systems (state only, no drawing).
using System;

namespace UnityEngine;

public class Renderer : Behaviour
{
    Material shared;
    bool owned;

    public Material sharedMaterial
    {
        get => shared;
        set
        {
            shared = value;
            owned = false;
        }
    }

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
        set => sharedMaterial = value;
    }

    internal override void AfterCopy() => owned = false;
}

public class MeshRenderer : Renderer { }

public class SpriteRenderer : Renderer
{
    public Sprite sprite;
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
    public Color color = Color.white;
}

public class CanvasRenderer : Component
{
    float alpha = 1f;
    public void SetAlpha(float alpha) => this.alpha = alpha;
}

public class Animator : Behaviour
{
    public string playedState;
    public int playCount;

    public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
    {
        playedState = stateName;
        playCount++;
    }
}

public class Animation : Behaviour
{
    public int playCount;
    public bool isPlaying { get; private set; }

    public bool Play()
    {
        isPlaying = true;
        playCount++;
        return true;
    }

    public void Stop() => isPlaying = false;
}

public class ParticleSystem : Component
{
    bool playing;
    internal bool playOnAwake = true;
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
    public void Play(bool withChildren = true) => Each(withChildren, p => p.playing = true);
    public void Stop(bool withChildren = true) => Each(withChildren, p => p.playing = false);
    public void Clear(bool withChildren = true) { }

    void Each(bool withChildren, Action<ParticleSystem> a)
    {
        foreach (var p in withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this })
            a(p);
    }

    internal override void ActiveChanged(bool active) => playing = active && playOnAwake;

    public struct MainModule
    {
        internal ParticleSystem ps;
        public int maxParticles { get => ps.maxParticles; set => ps.maxParticles = value; }
        public MinMaxCurve startLifetime { get => ps.startLifetime; set => ps.startLifetime = value; }
        public bool playOnAwake { get => ps.playOnAwake; set => ps.playOnAwake = value; }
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
        public AnimationCurve curve;

        public MinMaxCurve(float constant)
        {
            this.constant = constant;
            curve = null;
        }

        public MinMaxCurve(float multiplier, AnimationCurve curve)
        {
            constant = multiplier;
            this.curve = curve;
        }

        public float curveMultiplier { get => constant; set => constant = value; }
        public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
    }

    public struct MinMaxGradient
    {
        public Gradient gradient;
        public Color color;

        public MinMaxGradient(Gradient gradient)
        {
            this.gradient = gradient;
            color = Color.white;
        }

        public MinMaxGradient(Color color)
        {
            gradient = null;
            this.color = color;
        }

        public static implicit operator MinMaxGradient(Gradient gradient) => new MinMaxGradient(gradient);
        public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
    }
}
