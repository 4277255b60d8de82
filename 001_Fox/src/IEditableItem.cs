namespace Fox
{
    /// <summary>
    /// Interface which provides the additional functionality 
    /// to edit items on the runtime.
    /// </summary>
    public interface IEditableItem
    {
        /// <summary>
        /// The name of the item which will be displayed on screen.
        /// </summary>
        string Name { get; }
    }
}
