// Stand-in for UnityEngine.UI.Extensions.UICircle (Unity UI Extensions): a circle graphic whose fill
// percentage (0-100) is kept as state; nothing is drawn.
namespace UnityEngine.UI.Extensions
{
    public class UICircle : MaskableGraphic
    {
        [SerializeField] private int _fillPercent = 100;

        public int FillPercent
        {
            get => _fillPercent;
            set => _fillPercent = Mathf.Clamp(value, 0, 100);
        }
    }
}
