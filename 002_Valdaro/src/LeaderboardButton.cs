/*
 * Sets up the leaderboard button's look and opens the global leaderboard when the button is
 * tapped. The button shows the off sprite and switches to the on sprite only while pressed. The
 * flag passed to ShowLeaderboard depends on whether the selection panel is showing.
 */
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using Fox;
using Valdaro.Core;
using Valdaro.Services;
using Valdaro.UI;

public class LeaderboardButton : NorreVio
{
	[UsedImplicitly]
	[SerializeField]
	private Button _leaderboardButton;
	
	[UsedImplicitly]
	[SerializeField]
	private Sprite _leaderboardAndroidOnSprite;
	
	[UsedImplicitly]
	[SerializeField]
	private Sprite _leaderboardAndroidOffSprite;

	private ILeaderboardManager _leaderboardManager;
	private ValdaroScreenManager _screenManager;

	private void Awake()
	{
		_leaderboardManager = this.GetLeaderboardManager();
		_screenManager = this.GetScreenManager();

		_leaderboardButton.image.sprite = _leaderboardAndroidOffSprite;
		// SpriteState is a struct, so it is filled in as a local copy and assigned back; setting
		// pressedSprite directly on the button's spriteState would not compile.
		var state = new SpriteState();
		state.pressedSprite = _leaderboardAndroidOnSprite;
		_leaderboardButton.spriteState = state;
		
		_leaderboardButton.SafeAddListenerWithTap(() =>
		{
			// False is passed when the selection panel is showing, and true on every other screen.
			if (_screenManager.IsShowingScreen<SelectionPanel>())
			{
				_leaderboardManager.GlobalLeaderboard.ShowLeaderboard(false);	
			}
			else
			{
				// If show gameleaderboard while in gameplay then sync the score after gamescreen opens
				_leaderboardManager.GlobalLeaderboard.ShowLeaderboard(true);
			}
		});
	}
}
