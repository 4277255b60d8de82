/*
 * Base UI component that records the last applied theme and gives subclasses the ScreenManager
 * singleton.
 */
namespace Fox.UI
{
    public class UIBase : NorreVio
    {
        protected IGUITheme CurrentTheme { get; private set; }

        protected static ScreenManager ScreenManager => Singleton<ScreenManager>.Instance;

        public virtual void AdjustToTheme(IGUITheme theme)
        {
            CurrentTheme = theme;
        }
    }
}
