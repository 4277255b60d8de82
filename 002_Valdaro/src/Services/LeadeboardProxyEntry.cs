/*
 * A serializable leaderboard row whose name, profile sprite, placement and score can be set in the
 * Unity inspector, so hand-made rows can stand in for a live leaderboard. Each of these properties
 * reads and writes its serialized field directly.
 */
using System;
using JetBrains.Annotations;
using Valdaro.Core;
using Valdaro.UI;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using Random = UnityEngine.Random;

namespace Valdaro.Services
{
    [Serializable]
    public class LeadeboardProxyEntry : ILeaderboardEntry
    {
        [UsedImplicitly, SerializeField]
        private string _name;

        [UsedImplicitly, SerializeField]
        private Sprite _profile;

        [UsedImplicitly, SerializeField]
        private int _placement;

        [UsedImplicitly, SerializeField]
        private int _score;

        /// <summary>
        /// Id and IsLocalPlayer are auto-properties, so Unity does not serialize them; they stay
        /// unset unless code assigns them at runtime.
        /// </summary>
        public string Id { get; set; }

        public int Placement
        {
            get { return _placement; }
            set { _placement = value; }
        }

        public bool IsLocalPlayer { get; set; }

        public Sprite Profile
        {
            get { return _profile; }
            set { _profile = value; }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public int Score
        {
            get { return _score; }
            set { _score = value; }
        }

        public override string ToString()
        {
            // The result is the name and score joined by a colon; for example, name "P1" with
            // score 120 gives "P1:120".
            return $"{_name}:{_score}";
        }

        public void CreateProfileFromTexture(Texture2D texture)
        {
            // The sprite covers the whole texture. Its pivot is Vector2.zero, which is the
            // bottom-left corner in normalized sprite coordinates.
            Profile = Sprite.Create(texture, new Rect(0.0f, 0.0f, texture.width, texture.height), Vector2.zero);
        }

        public LeadeboardProxyEntry SetScoreFromRaw(int rawScore)
        {
            Score = rawScore;
            return this;
        }
    }
}
