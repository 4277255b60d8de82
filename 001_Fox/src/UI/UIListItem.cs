/*
 * Base list row that is bound to one data item and built to be reused. Initialize hides both
 * dividers, clears highlights, records the index through Init and then calls the RefreshContent
 * hook that subclasses fill in. For reuse, Pool only deactivates the object. Resume reactivates
 * it, swaps in new data and reparents it when needed, but does not refresh content or update the
 * index.
 */
namespace Fox.UI
{
    using JetBrains.Annotations;
    using UnityEngine;
    using UnityEngine.UI;

    /// <summary>
    /// List item that initializes itself and its data.
    /// This object must be child of an UIListPanel respectively, no parents are checked.
    /// </summary>
    /// <typeparam name="TDataType">The data class to</typeparam>
    public abstract class UIListItem<TDataType> : UIBase, IListItem
    {
        [UsedImplicitly]
        [SerializeField] private Button _selectButton;
        [UsedImplicitly]
        [SerializeField] private GameObject _topDivider = null;
        [UsedImplicitly]
        [SerializeField] private GameObject _bottomDivider = null;
        /// <summary>
        /// Highlight and RemoveHighlight iterate this array without a null check, and Initialize
        /// calls RemoveHighlight, so the array must be assigned.
        /// </summary>
        [UsedImplicitly]
        [SerializeField] private GameObject[] _higlightObjects = null;

        private int? _siblingIndex;

        /// <summary>
        /// Button to manage the selection/submit events.
        /// </summary>
        public Button SelectButton => _selectButton;
        public TDataType DataItem { get; protected set; }
        public RefreshableScrollRect ParentScroller { get; set; }
        public GameObject GameObject => gameObject;
        /// <summary>
        /// Index passed to the last Initialize call; Resume leaves it unchanged.
        /// </summary>
        protected int LastKnownItemIndex { get; private set; }


        protected virtual void Init(int itemIndex)
        {
            LastKnownItemIndex = itemIndex;
        }

        public void Initialize(TDataType dataItem, int itemIndex)
        {
            DataItem = dataItem;
            // Visual state is reset first so a reused row does not keep the dividers or highlights
            // from its previous data.
            ToggleDividers(false, false);
            RemoveHighlight();
            Init(itemIndex);
            RefreshContent(itemIndex);
        }

        /// <summary>
        /// Switch dividers on or off.
        /// </summary>
        /// <param name="topOn"></param>
        /// <param name="bottomOn"></param>
        public void ToggleDividers(bool topOn, bool bottomOn)
        {
            // Either divider may be unassigned, and a missing one is skipped.
            if (_bottomDivider != null)
            {
                _bottomDivider.SetActive(bottomOn);
            }
            if (_topDivider != null)
            {
                _topDivider.SetActive(topOn);
            }
        }

        public virtual void RefreshContent(int itemIndex)
        {
            
        }

        public virtual void Highlight()
        {
            foreach (var obj in _higlightObjects)
            {
                obj.SetActive(true);
            }
        }

        public virtual void RemoveHighlight()
        {
            foreach (var obj in _higlightObjects)
            {
                obj.SetActive(false);
            }
        }

        public virtual void Select()
        {
            
        }

        public virtual void Resume(TDataType data, Transform parent, int itemIndex)
        {
            gameObject.SetActive(true);
            DataItem = data;

            // Reparents only when the parent differs. SetParent without a flag keeps the world
            // position.
            if (parent != transform.parent)
            {
                transform.SetParent(parent);
            }
        }

        public virtual void Pool()
        {
            gameObject.SetActive(false);
        }
    }
}
