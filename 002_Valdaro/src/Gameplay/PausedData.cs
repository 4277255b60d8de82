/*
 * Builds data for a pause: whether to use the pause panel, and a text with one "item: count" line
 * for each remaining objective requirement above zero.
 */
using System.Collections.Generic;
using Valdaro.Core;

namespace Valdaro.Gameplay
{
    public class PausedData
    {
        public string RemainingObjectives { get; private set; }
        public bool UsePausePanel { get; private set; }

        public PausedData(IStageSession currentSession, bool usePausePanel)
        {
            var remainingObjectives = "";
            UsePausePanel = usePausePanel;
            // An item with 3 left adds its name, ": 3" and a newline. When every count is zero,
            // the text stays empty.
            foreach (KeyValuePair<ObjectiveItem, int> pair in currentSession.CurrentObjective.RemainingRequirements)
            {
                if (pair.Value > 0)
                    remainingObjectives += pair.Key + ": " + pair.Value + "\n";
            }

            RemainingObjectives = remainingObjectives;
        }
    }
}
