/*
 * Fills one leaderboard row from an ILeaderboardEntry with a cleaned player name, the score with
 * digit grouping, and a placement number and badge sprite. The list calls RefreshContent for the
 * row's index, which passes DataItem to SetupItem. Hide deactivates the row, and SetupItem
 * reactivates it only for a placement of zero or more.
 */
using Fox.UI;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace Valdaro.UI
{
    public class LeaderboardItem : UIListItem<ILeaderboardEntry>
    {
        [UsedImplicitly] [SerializeField] private TextMeshProUGUI _nameLabel;
        [UsedImplicitly] [SerializeField] private TextMeshProUGUI _timeLabel;
        [UsedImplicitly] [FormerlySerializedAs("_floorLabel")] [SerializeField] private TextMeshProUGUI _scoreLabel;
        [UsedImplicitly] [SerializeField] private TextMeshProUGUI _placementLabel;
        [UsedImplicitly] [SerializeField] private Image _placementImage;
        [UsedImplicitly] [SerializeField] private Sprite[] _placementSprites;

        public override void RefreshContent(int itemIndex)
        {
            base.RefreshContent(itemIndex);
            SetupItem(DataItem);
        }

        public void SetupItem(ILeaderboardEntry entry)
        {
            var playerNameEmptyRLM = System.Convert.ToChar(8206);

            var playerNameStartChar = System.Convert.ToChar(8207);

            var playerNameEndChar = System.Convert.ToChar(8236);

            var playerNameStartCharTwo = System.Convert.ToChar(8234);

            // Removes four characters given by code point, plus curly quotes. An opening quote is
            // removed only where it directly follows the character from 8206, while a closing
            // quote is removed anywhere.
            var playerNameValid = entry.Name.Replace(playerNameEmptyRLM + "“", string.Empty).Replace("”", string.Empty)
                .Replace(playerNameEmptyRLM.ToString(), string.Empty).Replace(playerNameStartChar.ToString(), "")
                .Replace(playerNameEndChar.ToString(), "").Replace(playerNameStartCharTwo.ToString(), "");
            
            playerNameValid = playerNameValid.Trim();
            _nameLabel.text = playerNameValid;
            
            // "N0" gives a whole number with the current culture's group separators, for example
            // 12345 as "12,345" in an English culture.
            _scoreLabel.text = entry.Score.ToString("N0");

            // A negative placement leaves the label, sprite and active state as the previous entry
            // set them.
            if (entry.Placement >= 0)
            {
                _placementLabel.text = entry.Placement.ToString();
                // Placements past the end of the sprite array fall back to the first sprite; with
                // three sprites, placement 5 uses sprite 0.
                _placementImage.sprite = _placementSprites.Length > entry.Placement
                    ? _placementSprites[entry.Placement]
                    : _placementSprites[0];

                gameObject.SetActive(true);
            }
        }

        private bool IsOdd(int value)
        {
            return value % 2 != 0;
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
