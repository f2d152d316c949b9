// Plain stand-in for TextMeshPro (no rendering): text components hold their string, colour, size and alignment.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        TopLeft = 257,
        Center = 514
    }

    /// <summary>
    /// Derives directly from Graphic here, while TextMeshPro's TMP_Text derives from
    /// MaskableGraphic.
    /// </summary>
    public abstract class TMP_Text : Graphic
    {
        [SerializeField] private string _text = string.Empty;
        [SerializeField] private float _fontSize = 36f;
        [SerializeField] private TextAlignmentOptions _alignment = TextAlignmentOptions.TopLeft;

        public virtual string text { get => _text; set => _text = value ?? string.Empty; }
        public float fontSize { get => _fontSize; set => _fontSize = value; }
        public TextAlignmentOptions alignment { get => _alignment; set => _alignment = value; }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TextMeshPro : TMP_Text
    {
    }
}
