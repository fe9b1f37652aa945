// Stand-in of the TextMeshPro text components for running the mod library without Unity: they hold values, nothing is drawn.
using UnityEngine;

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        TopLeft,
        Center
    }

    public enum HorizontalAlignmentOptions
    {
        Left,
        Center,
        Right
    }

    public enum VerticalAlignmentOptions
    {
        Top,
        Middle,
        Bottom
    }

    public class TMP_FontAsset : Object
    {
    }

    public class TMP_Text : MonoBehaviour
    {
        public string text { get; set; } = string.Empty;
        public Color color { get; set; } = Color.white;
        public TMP_FontAsset font { get; set; }
        public float fontSize { get; set; } = 36f;
        public float fontSizeMin { get; set; }
        public float fontSizeMax { get; set; } = 72f;
        public bool enableAutoSizing { get; set; }
        public TextAlignmentOptions alignment { get; set; }
        public HorizontalAlignmentOptions horizontalAlignment { get; set; }
        public VerticalAlignmentOptions verticalAlignment { get; set; }
    }

    /// <summary>
    /// Drawn by a MeshRenderer on its object, made on first use; sortingOrder is that renderer's.
    /// </summary>
    public class TextMeshPro : TMP_Text
    {
        public Renderer renderer => GetComponent<MeshRenderer>() ?? gameObject.AddComponent<MeshRenderer>();

        public int sortingOrder
        {
            get => renderer.sortingOrder;
            set => renderer.sortingOrder = value;
        }
    }

    /// <summary>
    /// Text of the user interface (dialog titles and descriptions).
    /// </summary>
    public class TextMeshProUGUI : TMP_Text
    {
    }
}
