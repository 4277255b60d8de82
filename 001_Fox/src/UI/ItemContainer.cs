/*
 * Builds and maintains a UI list of TItemType views for TDataType data under a root transform,
 * driven by an ItemContainerConfiguration. CreateItems clears or appends, reuses pooled views
 * keyed by the data's ToString or instantiates new ones, and then reorders siblings; UpdateItems
 * reconciles existing views by Equals. Every object the container creates is registered in
 * _containerObjects, and its Destroy refuses anything else, so creation must go through its own
 * Instantiate methods. Drag-to-refresh states from the scroll rect drive spinner tweens, while
 * empty data raises NoItemsDetected and can show a placeholder.
 */
using DG.Tweening;
using Fox.Extensions;
using JetBrains.Annotations;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Fox.UI
{
    public class ItemContainer<TItemType, TDataType> : IListItemContainer<TItemType, TDataType>
        where TItemType : UIListItem<TDataType>
    {
        private ItemContainerConfiguration _configuration;
        private Action<TItemType> _configureCallback;
        /// <summary>
        /// Exists only when CacheItems was set at construction. Keys are the data item's ToString,
        /// so data items that share a string share one view.
        /// </summary>
        private Dictionary<string, TItemType> _itemPool;

        [SerializeField]
        private ItemClearing ItemClearing => _configuration.ItemClearing;

        private GameObject ListItemPrefab => _configuration.ListItemPrefab;
        private GameObject ListItemDivider => _configuration.ListItemDivider;
        public Transform ListItemRoot => _configuration.ListItemRoot;
        private Image RefreshSpinner => _configuration.RefreshSpinner;
        private CanvasGroup RefreshSpinnerGroup => _configuration.RefreshSpinnerGroup;
        private bool CacheItems => _configuration.CacheItems;
        private Color RefreshReadyColor => _configuration.RefreshReadyColor;
        private Color RefreshPendingColor => _configuration.RefreshPendingColor;
        private float RefreshReadyAlpha => _configuration.RefreshReadyAlpha;
        private float RefreshPendingAlpha => _configuration.RefreshPendingAlpha;
        public RefreshableScrollRect ScrollRect => _configuration.ScrollRect;
        public event Action<ItemSelection<TItemType, TDataType>> ItemSelected;
        public event Action RefreshRequestConfirmed;
        public event Action<RefreshDragState> RefreshStateChanged;
        public event Action<Transform, bool> NoItemsDetected;

        public List<TItemType> Items { get; private set; }
        protected string SortingField { get; set; }
        protected bool InvertSorting { get; set; }
        public ItemSelection<TItemType, TDataType> SelectedItem { get; private set; }

        public bool HasAnyItems => Items != null && Items.Count > 0;

        public ItemContainerConfiguration Configuration => _configuration;

        /// <summary>
        /// Every GameObject this container instantiated, mapped to its transform, requested
        /// component or placeholder. Destroy and placeholder removal both check membership here.
        /// </summary>
        private Dictionary<GameObject, Component> _containerObjects = new Dictionary<GameObject, Component>();

        public ItemContainer(ItemContainerConfiguration configuration)
        {
            _configuration = configuration;

            // Refresh is wired only when there is a scroll rect and at least one spinner visual.
            // The spinner image then fades to zero and is deactivated, staying hidden until a drag
            // starts.
            if (ScrollRect != null)
            {
                if (RefreshSpinner != null || RefreshSpinnerGroup != null)
                {
                    ScrollRect.Init(Configuration.RefreshSpinnerSizeRect, Configuration.RefreshDelayFunction);
                    ScrollRect.RefreshStateChanged += ScrollerRefreshChanged;

                    if (RefreshSpinner != null)
                    {
                        RefreshSpinner.DOFade(0f, 0.1f).OnComplete(() => RefreshSpinner.gameObject.SetActive(false));
                    }
                }
            }

            if (_configuration.CacheItems)
            {
                _itemPool = new Dictionary<string, TItemType>();
            }
        }

        /// <summary>
        /// Keeps a single callback, replacing any earlier one. It runs on every view CreateItem
        /// returns, new or pooled, and the container is returned for chaining.
        /// </summary>
        public ItemContainer<TItemType, TDataType> ConfigureItem(Action<TItemType> configureAction)
        {
            _configureCallback = configureAction;
            return this;
        }

        public T ShowPlaceholder<T>(string text, Transform itemRoot = null, bool animate = false) where T : IContainerPlaceholder

        {
            // Returns default(T) when no NoItemsPrefab is configured, so callers must handle that
            // result.
            if (Configuration.NoItemsPrefab == null)
                return default(T);
            var root = itemRoot == null ? ListItemRoot : itemRoot;
            var entry = InstantiatePlaceholder(Configuration.NoItemsPrefab, root);
            var placeHolder = entry.GameObject.GetComponent<T>();
            placeHolder.Show(text, animate);
            return placeHolder;
        }

        public List<TItemType> CreateItems(IEnumerable<TDataType> dataItems, GameObject prefab = null, bool appendItems = false, Transform itemRoot = null, bool hasSharedItems = false)
        {
            var root = itemRoot == null ? ListItemRoot : itemRoot;
            var returnItems = new List<TItemType>();
            // Read before clearing, so it reports whether this root held items from earlier calls;
            // HandleNoItems passes the value on.
            var hadItemsBefore = Items?.Any(i => i.transform.parent == root) ?? false;

            if (Items == null)
            {
                Items = new List<TItemType>();
            }
            // The data is enumerated once into an array, so its count and last element are read
            // without enumerating again.
            var array = dataItems.ToArray();
            var hasDataItems = array.Length != 0;
            if (!appendItems)
            {
                // The third argument tells ClearItems whether a placeholder should go through
                // RemovePlaceHolder because items are coming, or be destroyed outright.
                ClearItems(root, true, hasDataItems || hasSharedItems);
            }

            if (!hasDataItems)
            {
                HandleNoItems(root, hadItemsBefore);
                return returnItems;
            }

            RemovePlaceHolder(root, _configuration.AnimatePlaceholdersOnRemove);
            var lastItem = array.Last();
            var itemIndex = 0;
            foreach (var item in array)
            {
                var listItem = CreateItem(item, itemIndex++, prefab ?? ListItemPrefab, root);
                returnItems.Add(listItem);

                // Only the first view for a given ToString key enters the pool.
                if (CacheItems && !_itemPool.ContainsKey(item.ToString()))
                    _itemPool.Add(item.ToString(), listItem);

                // Matched by Equals, so any element equal to the last one also gets its dividers
                // toggled; for example, data A, B, A toggles views 0 and 2.
                if (item.Equals(lastItem))
                    listItem.ToggleDividers(true, true);

                Items.Add(listItem);
            }

            // Hierarchy order follows Items across all calls. For example, with two existing items
            // and three appended, the indexes run 0 to 4, so appended views land after the earlier
            // ones.
            var siblingIndex = 0;
            foreach (var item in Items)
            {
                item.transform.SetSiblingIndex(siblingIndex++);
            }

            return returnItems;
        }

        private TItemType CreateItem(TDataType dataItem, int itemIndex, GameObject prefab, Transform itemRoot)
        {
            TItemType listItem;
            // A pooled view is resumed with the new data, root and index. Otherwise the prefab is
            // instantiated through the container so it is registered, parented without keeping its
            // world position, named after the data's ToString (the name ClearItems compares with
            // pool keys), and wired for selection.
            if (TryGetFromPool(dataItem.ToString(), out listItem))
            {
                listItem.Resume(dataItem, itemRoot, itemIndex);
            }
            else
            {
                var instance = Instantiate(prefab);

                listItem = instance.GetComponent<TItemType>();
                listItem.ParentScroller = ScrollRect;
                instance.transform.SetParent(itemRoot, false);
                instance.name = dataItem.ToString();
                listItem.Initialize(dataItem, itemIndex);
                InitializeItem(listItem, dataItem);
            }


            // Runs for pooled and new views alike.
            _configureCallback.SafeInvoke(listItem);
            return listItem;
        }

        /// <summary>
        /// With caching, views are pooled and stay registered; without it, they are destroyed and
        /// unregistered. Items is emptied either way.
        /// </summary>
        public void ClearItems(Transform itemRoot = null, bool clearAllChildren = true, bool hasAnyItems = false)
        {
            if (itemRoot == null)
                itemRoot = ListItemRoot;

            if (Items != null)
            {
                foreach (var item in Items)
                {
                    if (CacheItems)
                    {
                        item.Pool();
                    }
                    else
                        Destroy(item.gameObject);
                }

                Items.Clear();
            }

            if (!clearAllChildren)
                return;

            // Keys are copied first because Destroy removes entries during the loop.
            var keys = _containerObjects.Keys.ToArray();
            foreach (var obj in keys)
            {
                // Only registered placeholders directly under the root whose name is not a pool
                // key are handled, and only when a pool exists. If items are coming, the
                // placeholder goes through RemovePlaceHolder, which may animate; otherwise it is
                // destroyed at once.
                if (_itemPool != null && !_itemPool.ContainsKey(obj.name) && obj.transform.parent == itemRoot && _containerObjects[obj] is IContainerPlaceholder)
                {
                    if (hasAnyItems)
                        RemovePlaceHolder(itemRoot);
                    else
                        Destroy(obj.gameObject);
                }
            }
        }

        /// <summary>
        /// Both overloads register the instance so this container's Destroy accepts it later; the
        /// generic one maps it to the requested component.
        /// </summary>
        public GameObject Instantiate(GameObject prefab)
        {
            var instance = UnityEngine.Object.Instantiate(prefab);
            _containerObjects.Add(instance, instance.transform);
            return instance;
        }

        public T Instantiate<T>(GameObject prefab) where T : Component
        {
            var instance = UnityEngine.Object.Instantiate(prefab);
            var component = instance.GetComponent<T>();
            _containerObjects.Add(instance, component);
            return component;
        }

        public IContainerPlaceholder InstantiatePlaceholder(GameObject prefab, Transform root)
        {
            // The placeholder interface is looked up on the instance, named after the root and
            // parented without keeping its world position. The cast to Component requires the
            // placeholder to be a component.
            var instance = UnityEngine.Object.Instantiate(prefab);
            var placeHolder = NorreVio.GetInterface<IContainerPlaceholder>(instance.transform);
            instance.name = $"PlaceHolderIn-{root.name}";
            instance.transform.SetParent(root, false);
            _containerObjects.Add(instance, (Component)placeHolder);

            return placeHolder;
        }

        public void Destroy(GameObject obj)
        {
            // Refuses unregistered objects, then unregisters the object and destroys it
            // immediately rather than at frame end.
            if (!_containerObjects.ContainsKey(obj))
                throw new InvalidOperationException("Trying to remove an object which does not belong to this container");
            _containerObjects.Remove(obj);
            UnityEngine.Object.DestroyImmediate(obj);
        }

        public void RemoveItem(TItemType item)
        {
            // The view leaves both Items and the pool, so CreateItem can no longer resume it.
            Items.Remove(item);
            var id = item.DataItem.ToString();
            if (_configuration.CacheItems && _itemPool.ContainsKey(id))
            {
                _itemPool.Remove(id);
            }

            Destroy(item.gameObject);
        }

        private bool TryGetFromPool(string id, out TItemType entry)
        {
            entry = null;
            // A pooled view is not removed from the pool when it is taken, so later calls can
            // resume the same view again.
            if (!CacheItems || !_itemPool.ContainsKey(id))
                return false;
            entry = _itemPool[id];
            return true;
        }

        public ListPanelDividerItem InsertDivider(string message = "", GameObject divederPrefab = null, Transform itemRoot = null)
        {
            var prefab = divederPrefab ?? ListItemDivider;
            if (prefab == null)
                throw new NullReferenceException("No item divider prefab has been connected to the panel: ");
            
            // The divider is registered but not added to Items, and ClearItems removes only
            // placeholders among registered objects, so dividers stay until they are destroyed
            // separately.
            var instance = Instantiate(prefab);
            var divider = instance.GetComponent<ListPanelDividerItem>();
            divider.Initialize<TItemType, TDataType>(message, this);
            instance.transform.SetParent(itemRoot != null ? itemRoot : ListItemRoot, false);
            return divider;
        }

        /// <summary>
        /// Matches existing items by data Equals. Missing ones are created and added to
        /// Items.
        /// </summary>
        public void UpdateItems(IEnumerable<TDataType> dataItems, GameObject prefab = null, Transform itemRoot = null)
        {
            var index = 0;
            foreach (var dataItem in dataItems)
            {
                // Each data item is searched for linearly. Views found are refreshed with their
                // new index but not moved in the hierarchy, and views whose data is absent are
                // kept.
                var listItem = Items.FirstOrDefault(it => it.DataItem.Equals(dataItem));
                if (listItem == null)
                {
                    listItem = CreateItem(dataItem, index, prefab ?? ListItemPrefab, itemRoot != null ? itemRoot : ListItemRoot);
                    Items.Add(listItem);
                }

                UpdateItem(listItem, index++);
            }
        }

        public void InitializeItem(TItemType item, TDataType dataItem)
        {
            if (item.SelectButton != null)
            {
                // The listener captures the view, so a click selects that exact view.
                item.SelectButton.onClick.AddListener(() => SelectItem(item));
            }
        }

        public virtual void SelectItem(TItemType item)
        {
            // The selection is stored before the view reacts and before ItemSelected receives that
            // same object.
            SelectedItem = new ItemSelection<TItemType, TDataType>() { SelectedItem = item, SelectedDataItem = item.DataItem };
            item.Select();
            ItemSelected.SafeInvoke(SelectedItem);
        }

        public virtual void UpdateItem(TItemType item, int itemIndex)
        {
            item.RefreshContent(itemIndex);
        }

        private void ScrollerRefreshChanged(RefreshDragState state)
        {
            switch (state)
            {
                // The group fades when one is set, and the spinner image is shown and tinted.
                case RefreshDragState.RefreshInitialized:
                    if (RefreshSpinnerGroup != null)
                    {
                        RefreshSpinnerGroup.DOFade(RefreshPendingAlpha, 0.5f);
                    }
                    if (RefreshSpinner != null)
                    {
                        RefreshSpinner.gameObject.SetActive(true);
                        RefreshSpinner.DOColor(RefreshPendingColor, 0.5f);
                    }
                    break;

                // Only one visual is tweened: the group's alpha when a group exists, otherwise the
                // spinner's colour. DOKill first stops the running tween so the two tweens do not
                // overlap.
                case RefreshDragState.RefreshReady:
                    if (RefreshSpinnerGroup != null)
                    {
                        RefreshSpinnerGroup.DOKill();
                        RefreshSpinnerGroup.DOFade(RefreshReadyAlpha, 0.25f);
                    }
                    else
                    {
                        RefreshSpinner.DOKill();
                        RefreshSpinner.DOColor(RefreshReadyColor, 0.25f);
                    }
                    break;

                case RefreshDragState.Refreshing:
                case RefreshDragState.Disabled:
                case RefreshDragState.Cancelled:
                case RefreshDragState.Done:
                    // Refreshing first asks for new data. With a RefreshDelayFunction configured,
                    // the hiding below is skipped and the spinner keeps showing.
                    if (state == RefreshDragState.Refreshing)
                    {
                        RefreshItems();
                        if (Configuration.RefreshDelayFunction != null)
                            break;
                    }

                    // Hiding fades the group and deactivates the spinner once the fade completes,
                    // or fades the spinner itself when there is no group.
                    if (RefreshSpinnerGroup != null)
                    {
                        RefreshSpinnerGroup.DOKill();
                        RefreshSpinnerGroup.DOFade(0f, 0.2f).OnComplete(() =>
                        {
                            if (RefreshSpinner != null)
                                RefreshSpinner.gameObject.SetActive(false);
                        });
                    }

                    else
                    {
                        RefreshSpinner.DOKill();
                        RefreshSpinner.DOFade(0f, 0.2f).OnComplete(() => RefreshSpinner.gameObject.SetActive(false));
                    }

                    break;
            }

            // Listeners get every state, after the visuals have reacted.
            RefreshStateChanged.SafeInvoke(state);
        }

        protected virtual void RefreshItems()
        {
            RefreshRequestConfirmed.SafeInvoke();
        }

        private void HandleNoItems(Transform itemRoot, bool hadItemsBefore)
        {
            NoItemsDetected.SafeInvoke(itemRoot, hadItemsBefore);
            // The placeholder created here is not shown through Show, unlike ShowPlaceholder.
            if (Configuration.AutoShowNoItemsPrefab)
                InstantiatePlaceholder(Configuration.NoItemsPrefab, itemRoot);
        }

        public void RemovePlaceHolder(Transform itemRoot = null, bool animate = true)
        {
            var root = itemRoot == null ? ListItemRoot : itemRoot;
            var placeHolder = NorreVio.GetInterface<IContainerPlaceholder>(root, true);
            // Placeholders this container did not register are left alone.
            if (placeHolder == null || !_containerObjects.ContainsKey(placeHolder.GameObject))
                return;
            if (animate && placeHolder.AnimateWhenHiding)
                placeHolder.Hide(() =>
                {
                    // Rechecked inside the callback, because the placeholder may already have been
                    // destroyed or unregistered before Hide finishes.
                    if (placeHolder.GameObject != null && _containerObjects.ContainsKey(placeHolder.GameObject))
                        Destroy(placeHolder.GameObject);
                });
            else
                Destroy(placeHolder.GameObject);
        }
    }
}
