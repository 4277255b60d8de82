/*
 * Holds the serialized scene references and switches one list container needs: the row prefab, an
 * optional divider, the parent transform rows go under, the pull-to-refresh spinner visuals and
 * the scroll rect. Each public property reads or writes its backing field directly. The queries
 * HasAnyItem, GetFirstItem and ClearItemsInEditor work on whatever IListItem components
 * GetAllInterfaces finds under the item root. They do not use any list kept by this class.
 * ItemType is worked out once from the prefab and cached. The creation and first-item hooks
 * required by IListContainer are kept as no-ops here.
 */
using System;
using System.Linq;
using DG.Tweening;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;

namespace Fox.UI
{
	[Serializable]
	public class ItemContainerConfiguration : IListContainer
	{
		/// <summary>
		/// FormerlySerializedAs lets Unity load values that scenes and prefabs saved under the old
		/// field names, so existing assets keep their wiring.
		/// </summary>
		[SerializeField, FormerlySerializedAs("ListItemPrefab")]
		private GameObject _listItemPrefab;
		[SerializeField, FormerlySerializedAs("ListItemDivider")]
		private GameObject _listItemDivider;
		[SerializeField, FormerlySerializedAs("ListItemRoot")]
		private Transform _listItemRoot;
		[SerializeField, FormerlySerializedAs("RefreshSpinner")]
		private Image _refreshSpinner;
		[SerializeField, FormerlySerializedAs("RefreshSpinnerGroup")]
		private CanvasGroup _refreshSpinnerGroup;
		[SerializeField, FormerlySerializedAs("RefreshSpinnerSizeRect")]
		private RectTransform _refreshSpinnerSizeRect;
		[FormerlySerializedAs("RefreshReadyColor"), SerializeField]
		private Color _refreshReadyColor;
		[FormerlySerializedAs("RefreshPendingColor"), SerializeField]
		private Color _refreshPendingColor;
		[SerializeField, FormerlySerializedAs("ScrollRect")]
		private RefreshableScrollRect _scrollRect;
		[SerializeField, FormerlySerializedAs("CacheItems")]
		private bool _cacheItems;
		[SerializeField, FormerlySerializedAs("NoItemsPrefab")]
		private GameObject _noItemsPrefab;
		[SerializeField, FormerlySerializedAs("AutoShowNoItemsPrefab")]
		private bool _autoShowNoItemsPrefab;
		[SerializeField, FormerlySerializedAs("ItemClearing")]
		private ItemClearing _itemClearing = ItemClearing.OnCancelledOnly;
		[SerializeField, FormerlySerializedAs("RefreshPendingAlpha")]
		private float _refreshPendingAlpha;
		[SerializeField, FormerlySerializedAs("RefreshReadyAlpha")]
		private float _refreshReadyAlpha;
		[SerializeField]
		private bool _animatePlaceholdersOnRemove;

		/// <summary>
		/// Cache for ItemType; null until ItemType is first read.
		/// </summary>
		private string _itemType;

		public Func<bool> RefreshDelayFunction { get; set; }

		public bool AnimatePlaceholdersOnRemove
		{
			get { return _animatePlaceholdersOnRemove; }
			set { _animatePlaceholdersOnRemove = value; }
		}

		public float RefreshReadyAlpha
		{
			get { return _refreshReadyAlpha; }
			set { _refreshReadyAlpha = value; }
		}

		public float RefreshPendingAlpha
		{
			get { return _refreshPendingAlpha; }
			set { _refreshPendingAlpha = value; }
		}

		public bool AutoShowNoItemsPrefab
		{
			get { return _autoShowNoItemsPrefab; }
			set { _autoShowNoItemsPrefab = value; }
		}

		public GameObject NoItemsPrefab
		{
			get { return _noItemsPrefab; }
			set { _noItemsPrefab = value; }
		}

		public bool CacheItems
		{
			get { return _cacheItems; }
			set { _cacheItems = value; }
		}

		public RefreshableScrollRect ScrollRect
		{
			get { return _scrollRect; }
			set { _scrollRect = value; }
		}

		public Color RefreshPendingColor
		{
			get { return _refreshPendingColor; }
			set { _refreshPendingColor = value; }
		}

		public Color RefreshReadyColor
		{
			get { return _refreshReadyColor; }
			set { _refreshReadyColor = value; }
		}

		public RectTransform RefreshSpinnerSizeRect
		{
			get { return _refreshSpinnerSizeRect; }
			set { _refreshSpinnerSizeRect = value; }
		}

		public CanvasGroup RefreshSpinnerGroup
		{
			get { return _refreshSpinnerGroup; }
			set { _refreshSpinnerGroup = value; }
		}
		
		public Image RefreshSpinner
		{
			get { return _refreshSpinner; }
			set { _refreshSpinner = value; }
		}
		
		public Transform ListItemRoot
		{
			get { return _listItemRoot; }
			set { _listItemRoot = value; }
		}

		public GameObject ListItemDivider
		{
			get { return _listItemDivider; }
			set { _listItemDivider = value; }
		}

		public GameObject ListItemPrefab
		{
			get { return _listItemPrefab; }
			set { _listItemPrefab = value; }
		}

		public ItemClearing ItemClearing
		{
			get { return _itemClearing; }
			set { _itemClearing = value; }
		}

		/// <summary>
		/// The divider is optional; a null divider prefab means no divider.
		/// </summary>
		public bool HasDivider
		{
			get { return _listItemDivider != null; }
		}

		public bool HasAnyItem
		{
			// Any() stops at the first IListItem found, so this does not count every row under the
			// root.
			get { return _listItemRoot.GetAllInterfaces<IListItem>().Any(); }
		}

		public string ItemType
		{
			// The first read takes the IListItem component on the prefab and stores its runtime
			// type name, for example "ShopRow" for a class of that name. Later reads return the
			// cached string even if ListItemPrefab is reassigned.
			get { return _itemType ?? (_itemType = ListItemPrefab.transform.GetInterface<IListItem>().GetType().Name); }
		}

		/// <summary>
		/// Always false for this configuration.
		/// </summary>
		public bool HasChangesOnFirstItem { get { return false; } }

		public void InstantiateItem()
		{ }

		public void InstantiateDivider()
		{ }

		/// <summary>
		/// A non-null itemRoot takes priority; otherwise rows under the configured root are
		/// cleared. DestroyImmediate is used because Unity does not allow Destroy in edit mode.
		/// </summary>
		public void ClearItemsInEditor(Transform itemRoot = null)
		{
			foreach (var item in (itemRoot != null ? itemRoot : _listItemRoot).GetAllInterfaces<IListItem>())
			{
				UnityEngine.Object.DestroyImmediate(item.GameObject);
			}
		}
		
		public void SaveFirstItem()
		{ }

		public Transform GetFirstItem()
		{
			// Rows are sorted by sibling index, so "first" means topmost in hierarchy order
			// whatever order GetAllInterfaces returns. With no rows, FirstOrDefault gives null and
			// so does the method.
			var first = _listItemRoot.GetAllInterfaces<IListItem>().OrderBy(i => i.GameObject.transform.GetSiblingIndex()).FirstOrDefault();
			return first == null ? null : first.GameObject.transform;
		}
	}
}
