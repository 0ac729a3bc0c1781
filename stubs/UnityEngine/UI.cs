// Stands in for Unity's UI components (UnityEngine.UI): they keep the layout and look they are given.
namespace UnityEngine.UI
{
    public sealed class CanvasScaler : Behaviour
    {
        public enum ScaleMode { ScaleWithScreenSize }
        public ScaleMode uiScaleMode;
        public Vector2 referenceResolution;
        public float matchWidthOrHeight;
    }

    public sealed class AspectRatioFitter : Behaviour
    {
        public enum AspectMode { FitInParent }
        public AspectMode aspectMode;
        public float aspectRatio;
    }

    public sealed class RawImage : Behaviour
    {
        public Texture texture;
        public Material material;
        public Color color = Color.white;
        public Rect uvRect = new Rect(0, 0, 1, 1);
        public bool raycastTarget = true;
    }
}
