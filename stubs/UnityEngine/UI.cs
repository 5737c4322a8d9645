// Stand-in for the Unity engine's UI (UnityEngine.UI): Text and Image keeping their state (no drawing, no Button: the host calls button methods).
namespace UnityEngine.UI;

public class Graphic : Behaviour
{
    public Color color = Color.white;
    public CanvasRenderer canvasRenderer => GetComponent<CanvasRenderer>() ?? gameObject.AddComponent<CanvasRenderer>();
    public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) => canvasRenderer.SetAlpha(alpha);
}

public class Text : Graphic
{
    public string text = "";
}

public class Image : Graphic
{
    public Sprite sprite;
    public float fillAmount = 1f;
}
