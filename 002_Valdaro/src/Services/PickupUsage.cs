/*
 * Counts how often one pickup was used in a session and when it was last used, on Unity's
 * Time.time clock. The constructor records the first use, so a new entry starts at 1.
 */
using Valdaro.Core;
using UnityEngine;

namespace Valdaro.Services
{
	public class PickupUsage
	{
		public int Usages { get; private set; }
		public IPickup Pickup { get; private set; }

		private float? ElapsedSinceLastSpawn
		{
			get
			{
				if (LastUsage == null)
					return null;
				return Time.time - LastUsage;
			}
		}

		public bool NeedsCooldown
		{
			get { return ElapsedSinceLastSpawn.HasValue && Pickup.HasSessionMinSpacing && ElapsedSinceLastSpawn < Pickup.MinSecondsBetweenSpawns; }
		}

		private float? LastUsage { get; set; }

		private float TimeRemainingTillNextPossibleSpawn
		{
			get
			{
				if (ElapsedSinceLastSpawn == null || !Pickup.HasSessionMinSpacing)
					return 0;
				// With MinSecondsBetweenSpawns 5 and 2 seconds elapsed this gives 3; once the
				// spacing has passed it goes negative.
				return Pickup.MinSecondsBetweenSpawns - ElapsedSinceLastSpawn.Value;
			}
		}

		public PickupUsage(IPickup pickup)
		{
			Pickup = pickup;
			ConfirmUsage();
		}

		public void ConfirmUsage()
		{
			Usages++;
			LastUsage = Time.time;
		}
	}
}
