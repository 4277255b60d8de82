namespace Fox.UI
{
    /// <summary>
    /// A look for the UI that screens are shown with and adjust to. It names no members: each game
    /// gives its own themes.
    /// </summary>
    public interface IGUITheme
    {
    }
}
