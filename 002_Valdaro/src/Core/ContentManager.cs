/*
 * Loads content libraries from Resources at "Content/<type name>", calls Init on each, and caches
 * them in static fields. Each property loads its library on first read while its field is empty.
 * Initialize fills eight of the caches up front. InitializeAsync starts the same eight loads
 * without waiting. FinishAsyncInit then keeps only the lift library from the finished requests, so
 * the other libraries still load through their properties. A nested class caches a shader that is
 * looked up by name.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Fox;
using Fox.Configuration;
using Fox.Helpers;
using Valdaro.UI;

namespace Valdaro.Core {
    /// <summary>
    /// Manages all foundation level game setups such as the game constants, stages and other libraries.
    /// </summary>
    public static class ContentManager {
        public static StageLibrary Stages {
            // The test uses UnityEngine.Object's bool conversion, so a field that holds a
            // destroyed object counts as empty and the library is loaded again.
            get { return _stageLibrary ? _stageLibrary : _stageLibrary = GetLibrary<StageLibrary>(); }
        }
        public static LiftLibrary Lifts { 
            get { return _liftLibrary ? _liftLibrary : _liftLibrary = GetLibrary<LiftLibrary>(); }
        }
        public static PassengerLibrary Passengers {
            get { return _passengerLibrary ? _passengerLibrary : _passengerLibrary = GetLibrary<PassengerLibrary>(); }
        }
        public static PickUpLibrary Pickups { 
            get { return _pickupsLibrary ? _pickupsLibrary : _pickupsLibrary = GetLibrary<PickUpLibrary>(); }
        }
        public static GiftLibrary Gifts {
            get { return _giftsLibrary ? _giftsLibrary : _giftsLibrary = GetLibrary<GiftLibrary>(); }

        }
        public static ProductLibrary Products {
            get { return _productLibrary ? _productLibrary : _productLibrary = GetLibrary<ProductLibrary>(); }
        }
        public static GameConstants GameConstants {
            get { return _gameConstants ? _gameConstants : _gameConstants = GetLibrary<GameConstants>(); }
        }
        public static NotificationsLibrary Notifications {
            get { return _notifications ? _notifications : _notifications = GetLibrary<NotificationsLibrary>(); }
        }
        public static PowerUpLibrary PowerUps {
            get { return _powerUps ? _powerUps : _powerUps = GetLibrary<PowerUpLibrary>(); }
        }
        //Used to retrieve any content library
        public static T GetLibrary<T>() where T : ContentLibrary {
            // GetLibrary<StageLibrary>() loads "Content/StageLibrary". If no such asset exists,
            // Resources.Load returns null and the Init call throws a NullReferenceException.
            var lib = Resources.Load<T>($"Content/{typeof(T).Name}");
            lib.Init();
            return lib;
        }
        private static ResourceRequest GetLibraryAsync<T>() where T : ContentLibrary {
            // Unlike GetLibrary, this does not call Init. The asset is only readable from the
            // request once it has finished.
            return Resources.LoadAsync<T>($"Content/{typeof(T).Name}");
        }

        //Load all the important pieces on boot and store them in memory for easy access.
        public static void Initialize() {
            // Each load here is synchronous and runs Init. PowerUpLibrary is not in this list, so
            // it is loaded the first time PowerUps is read.
            _giftsLibrary = GetLibrary<GiftLibrary>();
            _pickupsLibrary = GetLibrary<PickUpLibrary>();
            _passengerLibrary = GetLibrary<PassengerLibrary>();
            _stageLibrary = GetLibrary<StageLibrary>();
            _gameConstants = GetLibrary<GameConstants>();
            _notifications = GetLibrary<NotificationsLibrary>();
            _productLibrary = GetLibrary<ProductLibrary>();
            _liftLibrary = GetLibrary<LiftLibrary>();
        }
        /// <summary>
        /// The caller waits on these requests and then passes the same list to FinishAsyncInit.
        /// </summary>
        public static List<ResourceRequest> InitializeAsync() {
            return new List<ResourceRequest>() {
                GetLibraryAsync<GiftLibrary>(),
                GetLibraryAsync<PickUpLibrary>(),
                GetLibraryAsync<PassengerLibrary>(),
                GetLibraryAsync<StageLibrary>(),
                GetLibraryAsync<GameConstants>(),
                GetLibraryAsync<NotificationsLibrary>(),
                GetLibraryAsync<ProductLibrary>(),
                GetLibraryAsync<LiftLibrary>()
            };
        }

        public static void FinishAsyncInit(IEnumerable<ResourceRequest> requests) {
            // An unfinished request has a null asset, so this must run after all requests
            // complete. Otherwise First throws when no request holds a LiftLibrary. The lift
            // library is stored as loaded, with no Init call.
            _liftLibrary = requests.First(r => r.asset is LiftLibrary).asset as LiftLibrary;
        }

        private static LiftLibrary _liftLibrary;
        private static PassengerLibrary _passengerLibrary;
        private static StageLibrary _stageLibrary;
        private static PickUpLibrary _pickupsLibrary;
        private static GiftLibrary _giftsLibrary;
        private static ProductLibrary _productLibrary;
        private static GameConstants _gameConstants;
        private static NotificationsLibrary _notifications;
        private static PowerUpLibrary _powerUps;

        public class Shaders {
            private const string FoxUnlitPath = "Fox/FoxUnlit";
            //General Shaders
            private static Shader _foxUnlit;
            /// <summary>
            /// Shader.Find returns null when nothing matches, and ?? then leaves the cache empty,
            /// so the lookup runs again on the next read.
            /// </summary>
            public static Shader FoxUnlit { get { return _foxUnlit ?? (_foxUnlit = Shader.Find(FoxUnlitPath)); } }
        }
    }
}
