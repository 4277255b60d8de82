namespace Valdaro.UI
{
	using Core;
	using Fox;
	using TMPro;
	using UnityEngine;
	using UnityEngine.UI;

	/// <summary>
	/// Exposes the parts of one summary passenger to the overlay, which fades its images and
	/// disables its button when tapped.
	/// </summary>
	public class SummaryPassengerVisualiser : NorreVio
	{
		[PassengerColorId]
		[SerializeField]
		private string _unlockColorId;
		public  string UnlockColorId => this._unlockColorId;

		[JetBrains.Annotations.UsedImplicitly]
		[SerializeField]
		private Image _coinImage;
		public  Image CoinImage => this._coinImage;
		
		[JetBrains.Annotations.UsedImplicitly]
		[SerializeField]
		private Image _passengerActiveImage;
		public  Image PassengerActiveImage => this._passengerActiveImage;

		[JetBrains.Annotations.UsedImplicitly]
		[SerializeField]
		private TextMeshProUGUI _coinsLabel;
		public  TextMeshProUGUI CoinsLabel => this._coinsLabel;

		[JetBrains.Annotations.UsedImplicitly]
		[SerializeField]
		private Button _button;
		public  Button Button => this._button;
	}
}
