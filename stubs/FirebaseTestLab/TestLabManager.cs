// Stand-in for Firebase Test Lab's game-loop manager (Firebase.TestLab.TestLabManager): the game is not
// started by a Test Lab harness unless the host sets LaunchScenario; results are logged, and completing
// the test ends the scenario.
using UnityEngine;

namespace Firebase.TestLab
{
    public class TestLabManager
    {
        /// <summary>
        /// The game-loop scenario the harness starts the game with; 0 means none. Set by the host or a test.
        /// </summary>
        public static int LaunchScenario;

        private TestLabManager()
        {
            ScenarioNumber = LaunchScenario;
        }

        public static TestLabManager Instantiate()
        {
            return new TestLabManager();
        }

        public int ScenarioNumber { get; private set; }

        public bool IsTestingScenario => ScenarioNumber > 0;

        public void LogToResults(string message)
        {
            Debug.Log("[Test Lab stand-in] " + message);
        }

        public void NotifyHarnessTestIsComplete()
        {
            Debug.Log($"[Test Lab stand-in] Scenario {ScenarioNumber} complete");
            ScenarioNumber = 0;
        }
    }
}
