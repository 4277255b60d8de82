/*
 * Connects the game to a test-lab loop harness: Start creates the manager, and every frame while a
 * test scenario is running it logs the scenario number and handles it. Scenario 1 writes a success
 * line to the results and tells the harness the test is complete; any other number throws.
 */
using System;
using Fox;
using Firebase.TestLab;
using JetBrains.Annotations;
using UnityEngine;

namespace Valdaro.Services
{
    public class TestLoopHandler : Singleton<TestLoopHandler>
    {
        TestLabManager _testLabManager;

        const int Gameplay = 1;

        [UsedImplicitly]
        void Start()
        {
            _testLabManager = TestLabManager.Instantiate();
        }

        void Update()
        {
            if (_testLabManager.IsTestingScenario == false)
            {
                return;
            }

            Debug.Log("TESTING SCENARIO: " + _testLabManager.ScenarioNumber);

            switch (_testLabManager.ScenarioNumber)
            {
                case Gameplay:
                    _testLabManager.LogToResults("Successfully ran the game play test");
                    _testLabManager.NotifyHarnessTestIsComplete();
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
