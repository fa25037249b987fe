// Stand-in for the engine's UI (UnityEngine, UnityEngine.UI) and TextMesh Pro (TMPro): the pieces
// hold what they are given; nothing is laid out or drawn. A text's preferred width is measured
// from its characters and font size.
using UnityEngine.UI;

namespace UnityEngine
{
    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool blocksRaycasts = true, interactable = true;
    }

    public class Sprite : Object { }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color = Color.white;
        public Material material;
        public bool raycastTarget = true;
        public RectTransform rectTransform => (RectTransform)transform;
    }

    public class Image : Graphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }

        public Sprite sprite;
        public Type type;
        public float pixelsPerUnitMultiplier = 1f;
    }

    public class RawImage : Graphic
    {
        public Texture texture;
    }
}

namespace TMPro
{
    public enum FontStyles { Normal, Bold }
    public enum TextAlignmentOptions { Top, Center, MidlineLeft }
    public enum TextOverflowModes { Overflow, Ellipsis }

    public class TMP_FontAsset : UnityEngine.Object { }

    public class TMP_Text : Graphic
    {
        public string text = "";
        public TMP_FontAsset font;
        public UnityEngine.Material fontSharedMaterial;
        public FontStyles fontStyle;
        public float fontSize = 36f;
        public TextAlignmentOptions alignment;
        public TextOverflowModes overflowMode;

        // Each character taken as half the font size wide.
        public float preferredWidth => text.Length * fontSize * 0.5f;
    }

    public class TextMeshProUGUI : TMP_Text { }
}
