/*
 * Bundles the references a lift selection screen works with: upgrade buttons, name and description
 * labels, speed and capacity slot objects with their parents, layout rects, a logo animation, a
 * coin tally group, a reveal effect object and two float settings. Each reference is exposed
 * through a getter-only property, so other code can read it but not reassign it. Init is the only
 * behavior: it records the starting anchored x of the capacity and speed group rects the first
 * time it runs.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Valdaro.UI
{
    using Animation = UnityEngine.Animation;

    /// <summary>
    /// Serializable lets Unity store this plain class inline in whichever component holds it, so
    /// its SerializeField members appear in that component's inspector.
    /// </summary>
    [System.Serializable]
    public class LiftSelectorConfiguration
    {
        /// <summary>
        /// UsedImplicitly marks these fields as written by Unity's serializer, which keeps
        /// unused-field warnings quiet even though no code here assigns them.
        /// </summary>
        [UsedImplicitly]
        [SerializeField]
        private Button _upgradeCapacityButton = null;

        [UsedImplicitly]
        [SerializeField]
        private Button _upgradeSpeedButton = null;

        
        

        [UsedImplicitly]
        [SerializeField]
        private TextMeshProUGUI _nameLabel = null;

        [UsedImplicitly]
        [SerializeField]
        private TextMeshProUGUI _nameBackLabel = null;

        [UsedImplicitly]
        [SerializeField]
        private TextMeshProUGUI _nameShadowLabel = null;

        [UsedImplicitly]
        [SerializeField]
        private TextMeshProUGUI _descLabel = null;

        [UsedImplicitly]
        [SerializeField]
        private CanvasGroup _liftInfoLabelsCanvasGroup = null;

        [UsedImplicitly]
        [SerializeField]
        private TextMeshProUGUI _unavailableInfoLabel = null;

        [UsedImplicitly]
        [SerializeField]
        private GameObject _speedSlot = null;

        [UsedImplicitly]
        [SerializeField]
        private GameObject _capacitySlot = null;

        [UsedImplicitly]
        [SerializeField]
        private Transform _speedSlotParent = null;

        /// <summary>
        /// Unity stores the assigned reference under this field name, so renaming the field drops
        /// the inspector assignment unless FormerlySerializedAs keeps the old name.
        /// </summary>
        [UsedImplicitly]
        [SerializeField]
        private Transform _capactiySlotParent = null;

        [UsedImplicitly]
        [SerializeField]
        private TextMeshProUGUI _liftPriceLabel = null;

        [UsedImplicitly]
        [SerializeField]
        private GameObject _noInternetGO = null;

        [UsedImplicitly]
        [SerializeField]
        private GameObject _playButton = null;

        [UsedImplicitly]
        [SerializeField]
        private GameObject _buyButton = null;

        [UsedImplicitly]
        [SerializeField]
        private RectTransform _capacityGroupRect = null;

        [UsedImplicitly]
        [SerializeField]
        private RectTransform _speedGroupRect = null;

        [UsedImplicitly]
        [SerializeField]
        private RectTransform _playButtonRect = null;

        [UsedImplicitly]
        [SerializeField]
        private RectTransform _buyButtonRect = null;

        [UsedImplicitly]
        [SerializeField]
        private RectTransform _topBGRect = null;

        [UsedImplicitly]
        [SerializeField]
        private RectTransform _bottomButtonsRect = null;

        /// <summary>
        /// Animation here resolves through the alias above to the legacy UnityEngine.Animation
        /// component.
        /// </summary>
        [UsedImplicitly]
        [SerializeField]
        private Animation _logoAnimation = null;

        [UsedImplicitly]
        [SerializeField]
        private CanvasGroup _coinTallyCanvasGroup = null;

        [UsedImplicitly]
        [SerializeField]
        private GameObject _newLiftRevealFX = null;

        /// <summary>
        /// The 0.5 default holds until the inspector overrides it; this class only passes the value
        /// out through YPosition.
        /// </summary>
        [UsedImplicitly]
        [SerializeField]
        private float _yPosition = 0.5f;

        [UsedImplicitly]
        [SerializeField]
        private float _spacing = 2;

        /// <summary>
        /// Nullable so that "not yet captured" stays distinct from a real captured x of 0; both
        /// stay null until Init runs.
        /// </summary>
        private float? _initialCapacityGroupPosX;
        private float? _initialSpeedGroupPosX;

        private List<UIAttributeSlot> _speedSlots;
        private List<UIAttributeSlot> _capacitySlots;

        public TextMeshProUGUI NameLabel
        {
            get => _nameLabel;
        }

        public TextMeshProUGUI NameBackLabel
        {
            get => _nameBackLabel;
        }

        public TextMeshProUGUI NameShadowLabel
        {
            get => _nameShadowLabel;
        }

        public TextMeshProUGUI UnavailableInfoLabel
        {
            get => _unavailableInfoLabel;
        }

        public TextMeshProUGUI DescLabel
        {
            get => _descLabel;
        }

        public CanvasGroup LiftInfoLabelsCanvasGroup
        {
            get => _liftInfoLabelsCanvasGroup;
        }

        public Button UpgradeSpeedButton
        {
            get => _upgradeSpeedButton;
        }

        public Button UpgradeCapacityButton
        {
            get => _upgradeCapacityButton;
        }

 
        public float Spacing
        {
            get => _spacing;
        }

        public float YPosition
        {
            get => _yPosition;
        }

        public GameObject BuyButton
        {
            get => _buyButton;
        }

        public GameObject PlayButton
        {
            get => _playButton;
        }

        public TextMeshProUGUI LiftPriceLabel
        {
            get => _liftPriceLabel;
        }

        public GameObject NoInternetGO
        {
            get => _noInternetGO;
        }

        public RectTransform CapacityGroupRect
        {
            get => _capacityGroupRect;
        }

        public RectTransform SpeedGroupRect
        {
            get => _speedGroupRect;
        }

        public RectTransform PlayButtonRect
        {
            get => _playButtonRect;
        }

        public RectTransform BuyButtonRect
        {
            get => _buyButtonRect;
        }

        public RectTransform TopBGRect
        {
            get => _topBGRect;
        }

        public RectTransform BottomButtonsRect
        {
            get => _bottomButtonsRect;
        }

        public Animation LogoAnimation
        {
            get => _logoAnimation;
        }

        public CanvasGroup CoinTallyCanvasGroup
        {
            get => _coinTallyCanvasGroup;
        }

        public GameObject SpeedSlot
        {
            get => _speedSlot;
        }

        public GameObject CapacitySlot
        {
            get => _capacitySlot;
        }

        /// <summary>
        /// Reads _capactiySlotParent; only the property carries the corrected spelling.
        /// </summary>
        public Transform CapacitySlotParent
        {
            get => _capactiySlotParent;
        }

        public Transform SpeedSlotParent
        {
            get => _speedSlotParent;
        }

        /// <summary>
        /// Returns null until Init has run at least once.
        /// </summary>
        public float? InitialCapacityGroupPosX
        {
            get => _initialCapacityGroupPosX;
        }

        public float? InitialSpeedGroupPosX
        {
            get => _initialSpeedGroupPosX;
        }

        public GameObject NewLiftRevealFX
        {
            get => _newLiftRevealFX;
        }

        /// <summary>
        /// Only the first call records anything, so the group rects must be at their resting
        /// positions at that moment. For example, if the capacity group sits at x 120 on the first
        /// call and is later moved to 300, another call still leaves 120 stored.
        /// </summary>
        public void Init()
        {
            // Only the capacity value is tested, which works because both values are always set
            // together in the branch below.
            if (!InitialCapacityGroupPosX.HasValue)
            {
                _initialCapacityGroupPosX = CapacityGroupRect.anchoredPosition.x;
                _initialSpeedGroupPosX = SpeedGroupRect.anchoredPosition.x;
            }
        }
    }
}
