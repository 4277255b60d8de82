/*
 * Generic scrollable list screen that hands item creation, updating and clearing to an
 * ItemContainer built from the inspector configuration. Initialize creates that container and
 * routes its refresh, selection and empty-list events to virtual hooks, so every other method
 * needs Initialize to have run. When sort buttons are enabled, Shown wires each button to update
 * SortingField and InvertSorting and then calls Shown again, so an override can rebuild the list.
 * Hidden clears items according to the ItemClearing setting, and GetResult returns the container's
 * current selection.
 */
using Fox.Managers;
using I2.Loc;

namespace Fox.UI
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Extensions;
    using Fox.UI;
    using JetBrains.Annotations;
    using UnityEngine;
    using UnityEngine.UI;

    /// <summary>
    /// Marker interface with no members. Its variance lets a container of a derived item type stand
    /// in for one of the base item type, and a container of a base data type stand in for one of a
    /// derived data type.
    /// </summary>
    public interface IListItemContainer<out TItemType, in TDataType> : IListItemContainerBase
        where TItemType : MonoBehaviour, IListItem
    {

    }

    /// <summary>
    /// Provides base functionality to create scrollable lists in screens.
    /// </summary>
    /// <typeparam name="TItemType">The scrollrect item type.</typeparam>
    /// <typeparam name="TDataType">The underlying data to display.</typeparam>
    public abstract class UIListPanel<TItemType, TDataType> : UIListPanelBase, IListItemContainer<TItemType, TDataType>
        where TItemType : UIListItem<TDataType>
    {
        [SerializeField] private Image _refreshSpinner;
        [SerializeField] private Color _refreshReadyColor;
        [SerializeField] private Color _refreshPendingColor;
        [SerializeField]
        private bool _usesSortButtons;
        /// <summary>
        /// Defaults to clearing items only when the panel is cancelled; see Hidden.
        /// </summary>
        [SerializeField]
        private ItemClearing _itemClearing = ItemClearing.OnCancelledOnly;

        private ItemContainer<TItemType, TDataType> _mainContainer;
        private ISortButton[] _sortButtons;

        /// <summary>
        /// The current sort field and direction, set by the sort-button handler for subclasses to
        /// apply.
        /// </summary>
        protected string SortingField { get; set; }
        protected bool InvertSorting { get; set; }
        protected ItemSelection<TItemType, TDataType> SelectedItem => _mainContainer.SelectedItem;
        public ItemContainer<TItemType, TDataType> MainContainer
        {
            get => _mainContainer;
            private set => _mainContainer = value;
        }

        protected override void Initialize()
        {
            base.Initialize();
            _mainContainer = new ItemContainer<TItemType, TDataType>(ContainerConfiguration);
            // Each container event is forwarded to an empty virtual method below, which subclasses
            // override.
            _mainContainer.RefreshRequestConfirmed += RefreshItems;
            _mainContainer.RefreshStateChanged += RefreshStateChanged;
            _mainContainer.ItemSelected += ItemSelected;
            _mainContainer.NoItemsDetected += HandleNoItems;
        }

        protected virtual void ItemSelected(ItemSelection<TItemType, TDataType> item)
        {
            
        }

        /// <summary>
        /// Create items based on `dataItems`.
        /// </summary>
        /// <param name="dataItems"></param>
        /// <param name="prefab"></param>
        /// <param name="appendItems"></param>
        protected void CreateItems(IEnumerable<TDataType> dataItems, GameObject prefab = null, bool appendItems = false, Transform itemRoot = null)
        {
            _mainContainer.CreateItems(dataItems, prefab, appendItems, itemRoot);
        }

        /// <summary>
        /// Detroy all items in `ListItemRoot`.
        /// </summary>
        protected void ClearItems(Transform itemRoot = null, bool clearAllChildren = true)
        {
            _mainContainer.ClearItems(itemRoot, clearAllChildren); 
        }

        protected ListPanelDividerItem InsertDivider(string message = "", GameObject divederPrefab = null, Transform itemRoot = null)
        {
            return _mainContainer.InsertDivider(message, divederPrefab, itemRoot);
        }

        /// <summary>
        /// Refresh all list items based on `dataItems`.
        /// </summary>
        /// <param name="dataItems"></param>
        /// <param name="prefab"></param>
        protected void UpdateItems(IEnumerable<TDataType> dataItems, GameObject prefab = null, Transform itemRoot = null)
        {
            _mainContainer.UpdateItems(dataItems, prefab, itemRoot);
        }

        /// <summary>
        /// Overrides can customize a row and still call base so the container binds it.
        /// </summary>
        protected virtual void InitializeItem(TItemType item, TDataType dataItem)
        {
            _mainContainer.InitializeItem(item, dataItem);
        }

        protected virtual void UpdateItem(TItemType item, int itemIndex)
        {
            _mainContainer.UpdateItem(item, itemIndex);
        }

        public override void Shown(bool isBackNav = false)
        {
            base.Shown(isBackNav);

            if (!_usesSortButtons)
            {
                return;
            }
            
            // The buttons are collected again on every Shown call, and a listener is added to each
            // button on every call.
            _sortButtons = this.GetInterfaces<ISortButton>(true).ToArray();

            foreach (var button in _sortButtons)
            {
                button.Button.SafeAddListener(() =>
                {
                    foreach (var otherSort in _sortButtons)
                    {
                        // A failure to deactivate one button is swallowed so the remaining buttons
                        // and the sort state still update.
                        try
                        {
                            if (button.Button != otherSort.Button)
                            {
                                otherSort.MakeInactive();
                            }
                        }
                        catch (Exception)
                        {

                        }
                    }
                    
                    // Example: the first click on a field sets the direction from LowerIsBetter,
                    // and a second click on the same field flips it.
                    if (SortingField == button.SortingField)
                    {
                        InvertSorting = !InvertSorting;
                    }
                    else
                    {
                        InvertSorting = button.LowerIsBetter;
                    }
                    SortingField = button.SortingField;
                    // Showing again with isBackNav false lets subclasses re-sort with the new
                    // settings.
                    Shown(false);
                });
            }
        }

        public override IPanelSubmitResult GetResult()
        {
            // Returns the container's selection record as an IPanelSubmitResult.
            return SelectedItem;
        }

        public override void Hidden()
        {
            // Base hiding runs first, then items are cleared depending on whether the panel was
            // cancelled or submitted. ItemClearing values not listed in this switch clear nothing.
            base.Hidden();
            switch (_itemClearing)
            {
                case ItemClearing.OnCancelledOnly:
                    if (WasCancelled)
                    {
                        _mainContainer.ClearItems();                        
                    }
                    break;
                case ItemClearing.OnSubmittedOnly:
                    if (WasSubmitted)
                    {
                        _mainContainer.ClearItems();
                    }
                    break;
                case ItemClearing.OnBoth:
                    _mainContainer.ClearItems();
                    break;
            }
        }

        /// <summary>
        /// These default hooks do nothing; override them to react to container events.
        /// </summary>
        protected virtual void RefreshItems() { }
        protected virtual void RefreshStateChanged(RefreshDragState newState) { }
        protected virtual void HandleNoItems(Transform itemRoot, bool hadItemsBefore) { }
    }
}
