/*
 * A sort button that names the field it sorts by and whether lower values rank better; it can be
 * made inactive.
 */
using UnityEngine.UI;

namespace Fox.UI
{
    public interface ISortButton
    {
        string SortingField { get; }

        Button Button { get; }

        bool LowerIsBetter { get; }

        void MakeInactive();
    }
}
