/*
 * Is set up with the game manager through Init and raises events whose names match several
 * TutorialEventType values.
 */
using System;

namespace Valdaro.Services
{
	public interface ITutorialManager
	{
		bool IsControllingScene { get; }
		event Action TutorialStarted;
		event Action ReadyForInput;
		event Action PassengerReadyForDropoff;
		event Action<bool> ShowButtonFx;
		event Action DisableIntroCam;

		void Init( IGameManager manager );
	}
}
