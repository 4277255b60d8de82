/*
 * Every frame, recolours an Image according to its fill amount. The fill moves evenly along the
 * colors array, blending between neighbouring entries, while the image's own alpha is kept.
 */
using UnityEngine;
using UnityEngine.UI;


namespace Valdaro.UI
{
    public class ProgressColorFader : MonoBehaviour
    {
        private Image _image;

        public Color[] colors = new[] {Color.red, Color.yellow, Color.green};
        
        private void Start()
        {
            _image = GetComponent<Image>();
        }

        private void Update()
        {
            if (_image == null || colors.Length == 0)
            {
                return;
            }

            var fc = _image.fillAmount;
            // With three colors, a fill of 0.75 becomes 1.5, giving index 1 and a blend of 0.5,
            // which is halfway from yellow to green. A full fill gives index 2 and the last color.
            fc *= colors.Length - 1;
            
            var index = Mathf.FloorToInt(fc);

            var c = colors[0];

            if (index >= 0)
            {
                if (index + 1 < colors.Length)
                {
                    var d = fc - index;
                    c = Color.Lerp(colors[index], colors[index + 1], d);
                }
                else
                {
                    c = index < colors.Length ? colors[index] : colors[colors.Length - 1];
                }
            }
            // Only the RGB channels follow the fill; alpha stays whatever the image already had.
            c.a = _image.color.a;
            _image.color = c;
        }
    }
}
