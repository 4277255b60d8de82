/*
 * Carries the Stage that was loaded, set once at construction.
 */
using Valdaro.Core;

namespace Valdaro.Gameplay
{
    public class StageLoadedData
    {
        public Stage Stage { get; private set; }

        public StageLoadedData(Stage stage)
        {
            Stage = stage;
        }
    }
}
