/*
 * Divider row for a list panel whose Initialize copies the given message into its TextMeshPro
 * title label.
 */
using JetBrains.Annotations;
using TMPro;
using UnityEngine;

namespace Fox.UI
{
    public class ListPanelDividerItem : UIBase
    {
        [UsedImplicitly]
        [SerializeField]
        private TextMeshProUGUI _dividerTitleLabel;

        public virtual void Initialize<TItemType, TDataType>(string message, IListItemContainer<TItemType, TDataType> panel) where TItemType : UIListItem<TDataType>
        {
            _dividerTitleLabel.text = message;
        }
    }
}
