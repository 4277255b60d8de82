using System.Collections.Generic;

namespace Fox
{
    /// <summary>
    /// Interface which describes the given behaviour
    /// of an Unity MonoBehaviour that can be changed on 
    /// the runtime.
    /// The implementing class needs to inherit from 
    /// MonoBehaviour.
    /// </summary>
    /// <typeparam name="TItem">The type of the provided editable items</typeparam>
    public interface IEditableObject<TItem>
    {
        /// <summary>
        /// The currently selected items index.
        /// Items[SelectedIndex] will return the current item.
        /// </summary>
        int SelectedIndex { get; set; }
        /// <summary>
        /// The list of items of which any can be made active.
        /// </summary>
        IList<TItem> Items { get; }
    }
}
