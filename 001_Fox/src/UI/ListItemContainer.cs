/*
 * Defines the container contract that exposes a list's item root and scroll rect. Also defines two
 * panel submit results that hand back the chosen data item.
 */
namespace Fox.UI
{
    using Extensions;
    using Managers;
    using UnityEngine;
    using UnityEngine.UI;

    public interface IListItemContainerBase
    {
        Transform ListItemRoot { get; }
        RefreshableScrollRect ScrollRect { get; }
    }

    public class ItemSelection<TItemType, TDataType> : IPanelSubmitResult 
        where TItemType : UIListItem<TDataType>
    {
        public TItemType SelectedItem { get; set; }
        public TDataType SelectedDataItem { get; set; }
        /// <summary>
        /// Untyped copy of SelectedDataItem for callers that work through IPanelSubmitResult.
        /// </summary>
        public object DataItem => SelectedDataItem;
    }

    public class PanelResult<TDataType> : IPanelSubmitResult
    {
        public TDataType SelectedDataItem { get; set; }

        public PanelResult(TDataType item)
        {
            SelectedDataItem = item;
        }
        
        public object DataItem => SelectedDataItem;
    }
}
