/*
 * Checks three rule sets through the game's own classes: parsing an objective item's text,
 * generating an objective's passenger requirements from unlocked setups, and numbering floors
 * across a stage library. The generation test swaps in a passenger library and game constants by
 * writing private static fields of ContentManager through reflection. Dispose sets both fields
 * back to null after each test, so no later test sees this content.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Valdaro.Core;
using Xunit;

namespace Valdaro.Tests
{
    /// <summary>
    /// Rules the game rests on, through its own classes.
    /// </summary>
    public class RulesTests : IDisposable
    {
        /// <summary>
        /// Each type's weight. The generation test builds the library's types from this table and
        /// checks Count times weight against the units owed.
        /// </summary>
        private static readonly Dictionary<string, int> Weights = new Dictionary<string, int> { ["Normal"] = 1, ["Heavy"] = 2, ["Large"] = 3 };

        public void Dispose()
        {
            SetContent("_passengerLibrary", null);
            SetContent("_gameConstants", null);
        }

        /// <summary>
        /// Looks the field up by name. A misspelled name gives a null FieldInfo, so SetValue throws
        /// a NullReferenceException.
        /// </summary>
        private static void SetContent(string field, object library)
        {
            typeof(ContentManager).GetField(field, BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, library);
        }

        [Fact]
        public void ObjectiveItemParseReadsCountAndPlatforms()
        {
            // The number before the brackets is the count and the one inside is the platforms
            // generated. With a space, MaxActiveInstances is 1; without a space, as in "4(1)", it
            // is -1.
            var item = ObjectiveItem.Parse("3 (2)", "Red", "Large");
            Assert.Equal((3, 2, 1, "Red", "Large"), (item.Count, item.PlatformsGenerated, item.MaxActiveInstances, item.PassengerColorId, item.PassengerTypeId));
            Assert.Equal(-1, ObjectiveItem.Parse("4(1)", "Red", "Normal").MaxActiveInstances);
            // A count that is not a number, or is zero, makes Parse return null instead of
            // throwing.
            Assert.Null(ObjectiveItem.Parse("three (2)", "Red", "Normal"));
            Assert.Null(ObjectiveItem.Parse("0 (2)", "Red", "Normal"));
        }

        [Fact]
        public void GeneratedRequirementsFillUnitsWithinKindCapIncludingUnlocks()
        {
            var colors = new Dictionary<string, Color> { ["Red"] = Color.red, ["Blue"] = new Color(0f, 0f, 1f, 1f), ["Green"] = Color.green, ["Yellow"] = Color.yellow };
            SetContent("_passengerLibrary", ScriptableObject.CreateInstance<PassengerLibrary>()
                .With("_passengerTypes", Weights.Select(w => new PassengerType().With("_id", w.Key).With("_weight", w.Value)).ToList())
                .With("_passengerColors", colors.Select(c => new PassengerProfile().With("_id", c.Key).With("_baseColor", c.Value)).ToList()));
            SetContent("_gameConstants", ScriptableObject.CreateInstance<GameConstants>().With("_maxPassengerTypesPerObjective", 3));
            var objective = new Objective { UnitsToDeliver = 12, NumberOfFloors = 4, GenerationMode = ObjectiveRequirementMode.Generated };
            PassengerSetup Setup(string id) => new PassengerSetup { ColorId = id.Split(':')[0], TypeId = id.Split(':')[1] };

            // Repeated 200 times so the checks hold for every outcome, should generation vary
            // between calls.
            for (var run = 0; run < 200; run++)
            {
                // The player's unlocked passengers, and the previous stage's unlocks that must come in.
                var unlocked = new[] { "Red:Normal", "Blue:Normal", "Green:Normal", "Yellow:Normal", "Red:Heavy", "Green:Heavy", "Blue:Large" }.Select(Setup).ToList();
                var items = objective.GenerateObjectiveRequirements(unlocked, new[] { Setup("Green:Heavy") });

                // For example, 4 Green:Heavy (8) plus 4 Red:Normal (4) make the 12 units. Every
                // run must weigh exactly 12, use one to three kinds, and include the required
                // Green:Heavy.
                Assert.Equal(12, items.Sum(i => i.Count * Weights[i.PassengerTypeId]));
                Assert.InRange(items.Count, 1, 3);
                Assert.Contains(items, i => i.PassengerColorId == "Green" && i.PassengerTypeId == "Heavy");
            }

            // A must-use type heavier than the weight still owed waits while a later one fits.
            SetContent("_gameConstants", ScriptableObject.CreateInstance<GameConstants>().With("_maxPassengerTypesPerObjective", 4));
            objective.UnitsToDeliver = 3;
            var queued = objective.GenerateObjectiveRequirements(new[] { "Red:Normal", "Blue:Large" }.Select(Setup).ToList(), new[] { "Red:Heavy", "Blue:Large", "Green:Normal" }.Select(Setup));
            // Red:Heavy (2) plus Green:Normal (1) fill the 3 units exactly, leaving no room for
            // Blue:Large's 3.
            Assert.Equal(new[] { "Green:Normal 1", "Red:Heavy 1" }, queued.Select(i => i.UniqueId + " " + i.Count).OrderBy(i => i));

            // Must-use types that take every slot leave the rest to single units.
            SetContent("_gameConstants", ScriptableObject.CreateInstance<GameConstants>().With("_maxPassengerTypesPerObjective", 1));
            objective.UnitsToDeliver = 4;
            var filled = objective.GenerateObjectiveRequirements(new[] { "Red:Normal", "Blue:Large" }.Select(Setup).ToList(), new[] { Setup("Blue:Large") });
            // Blue:Large once (3) takes the single slot. The last unit comes as one Red:Normal, so
            // two items appear despite a cap of one.
            Assert.Equal(new[] { "Blue:Large 1", "Red:Normal 1" }, filled.Select(i => i.UniqueId + " " + i.Count).OrderBy(i => i));
        }

        [Fact]
        public void FloorsAreNumberedAcrossTowerStagesWithoutTutorialOrEndless()
        {
            Objective Floors(int count) => new Objective { NumberOfFloors = count };
            var tutorial = new Stage { Id = "Tutorial", Objectives = { Floors(2), Floors(3) } };
            var mine = new Stage { Id = "Gold Mine", Objectives = { Floors(4), Floors(6) } };
            var endless = new Stage { Id = "Endless", Objectives = { Floors(10) } }.With("_isEndlessModeStage", true);
            var city = new Stage { Id = "City", Objectives = { Floors(5), Floors(3) } };
            var library = ScriptableObject.CreateInstance<StageLibrary>().With("_stages", new List<Stage> { tutorial, mine, endless, city });
            // Init must run before GetLevelBaseNumber is asked.
            library.Init();

            var bases = new[] { tutorial, mine, city }.SelectMany(s => s.Objectives.Select(o => library.GetLevelBaseNumber(s, o)));
            // Tutorial counts from 0 (0, then 2). Gold Mine restarts at 0, then 4. Endless is
            // skipped. City starts after Gold Mine's 4+6=10, then 10+5=15.
            Assert.Equal(new[] { 0, 2, 0, 4, 10, 15 }, bases);
        }
    }
}
