/*
 * Shows a friend's profile picture and first name. Init asks the Facebook service to load the
 * user's profile image into the head image, then copies the friend's first name into the label.
 */
using Fox;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Valdaro.Visuals
{
    public class FriendVisualizer : NorreVio
    {
        [UsedImplicitly] [SerializeField]
        private Image _headImage;
        [UsedImplicitly] [SerializeField]
        private TextMeshProUGUI _userNameLabel;

        private IFacebookService _facebook;

        [UsedImplicitly]
        public void Init(string userId)
        {
            _facebook.WaitForProfileImage(userId, _headImage);
            _userNameLabel.text = _facebook.GetFriendById(userId).FirstName;
        }
    }
}
