// Stand-in for TMPro.TMP_Text, TextMeshProUGUI and TextMeshPro (TextMesh Pro): the text string, font
// size, margin and alpha as state. ForceMeshUpdate lays the characters out on one line as plain
// fixed-width quads (half the font size wide), enough for vertex effects and bounds; nothing is drawn.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Text : MaskableGraphic
    {
        [SerializeField] private string _text = "";
        [SerializeField] private float _fontSize = 36f;
        [SerializeField] private Vector4 _margin;

        [NonSerialized] private TMP_TextInfo _textInfo;
        [NonSerialized] private Bounds _bounds;

        public virtual string text
        {
            get => _text;
            set
            {
                if (_text == value)
                    return;
                _text = value;
                SetLayoutDirty();
            }
        }

        public float fontSize
        {
            get => _fontSize;
            set
            {
                if (_fontSize == value)
                    return;
                _fontSize = value;
                SetLayoutDirty();
            }
        }

        public Vector4 margin
        {
            get => _margin;
            set
            {
                if (_margin == value)
                    return;
                _margin = value;
                SetLayoutDirty();
            }
        }

        public float alpha
        {
            get => color.a;
            set
            {
                var c = color;
                c.a = value;
                color = c;
            }
        }

        public TMP_TextInfo textInfo
        {
            get
            {
                if (_textInfo == null)
                    ForceMeshUpdate();
                return _textInfo;
            }
        }

        public Bounds bounds => _bounds;

        public void SetText(string sourceText)
        {
            text = sourceText;
        }

        public void ForceMeshUpdate()
        {
            var source = _text ?? "";
            // Every character advances half the font size and spans 0.8 of it above the baseline
            // and 0.2 below. TextMesh Pro takes these values from the font asset's glyph and face
            // metrics instead. For example, at font size 36 each quad is 18 wide and runs from
            // -7.2 to 28.8.
            var advance = _fontSize * 0.5f;
            var ascent = _fontSize * 0.8f;
            var descent = -_fontSize * 0.2f;
            var info = new TMP_TextInfo
            {
                characterCount = source.Length,
                characterInfo = new TMP_CharacterInfo[source.Length]
            };
            var visible = 0;
            foreach (var c in source)
            {
                if (!char.IsWhiteSpace(c))
                    visible++;
            }
            var vertices = new Vector3[visible * 4];
            var vertex = 0;
            var min = new Vector3(_margin.x, descent, 0f);
            var max = min;
            for (var i = 0; i < source.Length; i++)
            {
                // Only the left margin is used and lines never wrap. TextMesh Pro wraps at the
                // rect's width, less the margins, when word wrapping is on.
                var left = _margin.x + i * advance;
                var isVisible = !char.IsWhiteSpace(source[i]);
                info.characterInfo[i] = new TMP_CharacterInfo
                {
                    isVisible = isVisible,
                    vertexIndex = isVisible ? vertex : 0,
                    materialReferenceIndex = 0,
                    baseLine = 0f
                };
                if (!isVisible)
                    continue;
                // Bottom left, top left, top right, bottom right.
                vertices[vertex + 0] = new Vector3(left, descent, 0f);
                vertices[vertex + 1] = new Vector3(left, ascent, 0f);
                vertices[vertex + 2] = new Vector3(left + advance, ascent, 0f);
                vertices[vertex + 3] = new Vector3(left + advance, descent, 0f);
                max = new Vector3(left + advance, ascent, 0f);
                vertex += 4;
            }
            info.meshInfo = new[] { new TMP_MeshInfo { vertices = vertices } };
            _textInfo = info;
            _bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        public void UpdateVertexData()
        {
            // The vertices live in textInfo; there is no mesh to upload them to here.
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TextMeshPro : TMP_Text
    {
    }
}
