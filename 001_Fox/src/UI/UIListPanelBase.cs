/*
 * List screen base that keeps older serialized list fields hidden in the inspector. It exposes the
 * scroll rect and item root through an ItemContainerConfiguration.
 */
namespace Fox.UI
{
    using Extensions;
    using Managers;
    using JetBrains.Annotations;
    using UnityEngine;
    using UnityEngine.Serialization;
    using UnityEngine.UI;

    /// <summary>
    /// Provides base functionality to create scrollable lists in screens.
    /// </summary>
    public class UIListPanelBase : ScreenBaseOverride
    {
        /// <summary>
        /// FormerlySerializedAs keeps scene data saved under the old public field names, and
        /// SetupConfiguration copies these fields into the configuration.
        /// </summary>
        [FormerlySerializedAs("ListItemPrefab")] [UsedImplicitly][SerializeField][HideInInspector] protected GameObject ListItemPrefabOld;
        [FormerlySerializedAs("ListItemDivider")] [UsedImplicitly][SerializeField][HideInInspector] protected GameObject ListItemDividerOld;
        [FormerlySerializedAs("ListItemRoot")] [UsedImplicitly][SerializeField][HideInInspector] protected Transform ListItemRootOld;
        [UsedImplicitly][SerializeField][HideInInspector] protected RefreshableScrollRect _scrollRect;
        [UsedImplicitly][SerializeField] private ItemContainerConfiguration _containerConfiguration;

        protected ItemContainerConfiguration ContainerConfiguration => _containerConfiguration;
        /// <summary>
        /// Both properties read from the configuration, not from the serialized _scrollRect field.
        /// </summary>
        public RefreshableScrollRect ScrollRect => _containerConfiguration.ScrollRect;
        public Transform ListItemRoot => _containerConfiguration.ListItemRoot;

        /// <summary>
        /// Overwrites the configuration's root, divider and prefab with the old fields, copying
        /// nulls when those fields are unset.
        /// </summary>
        public virtual void SetupConfiguration()
        {
            ContainerConfiguration.ListItemRoot = ListItemRootOld;
            ContainerConfiguration.ListItemDivider = ListItemDividerOld;
            ContainerConfiguration.ListItemPrefab = ListItemPrefabOld;
        }
    }
}
