/*
 * Drives the look of one tower platform: its floor number label, tint material, optional props and
 * friend markers. Setup runs first; it stores session and floor data, places the label, mirrors
 * generated left-side platforms and fetches props. SetColor then stores a colour profile with the
 * tint at zero alpha, and ActivateInternal, reached through Activate or StartObjective, fades the
 * tint in and swaps to an unlit shader. ActivateInternal reads the stored profile, so SetColor
 * must run first. ResetToColor restores the default shader and fades the tint out before applying
 * a new colour, while Highlight and PassengerArrived share one looping tween.
 */
using System.Collections.Generic;
using DG;
using DG.Tweening;
using Fox.Extensions;
using JetBrains.Annotations;
using Valdaro.Core;
using Valdaro.Gameplay;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;

namespace Valdaro.Visuals
{
    public class PlatformVisual : GameComponent, IPlatformVisual
    {
        /// <summary>
        /// When true, Setup places the floor number at one screen-derived x and StartObjective
        /// slides it to another.
        /// </summary>
        [UsedImplicitly, SerializeField]
        private bool _useDynamicFloorNumberPlacement = true;

        [UsedImplicitly, SerializeField]
        private Transform _visualRoot;

        [UsedImplicitly, SerializeField]
        private TextMeshPro _levelText;
        
        [UsedImplicitly, SerializeField]
        private RectTransform _levelTextTransform;

        /// <summary>
        /// Renderer whose material is faded and tinted; its bounds and mesh also supply Length and
        /// EffectsMesh.
        /// </summary>
        [FormerlySerializedAs("_renderer"), UsedImplicitly, SerializeField]
        private Renderer _tintRenderer;

        /// <summary>
        /// Optional renderer that is hidden once the tint has fully faded in and shown again by
        /// ResetToColor.
        /// </summary>
        [UsedImplicitly, SerializeField]
        private Renderer _defaultRenderer;

        [UsedImplicitly, SerializeField]
        private string _stageId;
        
        [UsedImplicitly, SerializeField]
        private string _objectiveId;

        [UsedImplicitly, SerializeField]
        private int _floorInTower;
        
        [UsedImplicitly, SerializeField]
        private bool _isLeftSide;
        
        [UsedImplicitly, SerializeField]
        private GameObject _propsPrefab;

        /// <summary>
        /// Shared platforms have their tint alpha reset in Show and can be hidden in Hide.
        /// </summary>
        [UsedImplicitly, SerializeField]
        private bool _isSharedPlatform;
        
        [UsedImplicitly, SerializeField]
        private GameObject _friendVisualizerPrefab;
        
        [UsedImplicitly, SerializeField]
        private Transform _friendsRoot;

        /// <summary>
        /// Looping yoyo tween started by Highlight and stopped by PassengerArrived.
        /// </summary>
        private Tweener _highlightTween;
        private IColorProfile _colorProfile;
        private IStageSession _session;
        /// <summary>
        /// Edit-mode copy of the shared material, created on first use in ActivateInternal and
        /// released by DestroyInEditor.
        /// </summary>
        private Material _editorTimeMaterial;
        /// <summary>
        /// Index within the current objective; times 0.2 seconds, it staggers the label slide in
        /// StartObjective.
        /// </summary>
        private int _floorInObjective;
        private PlatformProps _props;

        /// <summary>
        /// Tint colour captured by SetColor before it is replaced; Highlight pulses back toward it.
        /// </summary>
        private Color _startColor;
        /// <summary>
        /// Shader captured in Start, which ResetToColor restores after ActivateInternal has swapped
        /// in the unlit shader.
        /// </summary>
        private Shader _defaultShader;
        
        private Mesh _effectsMesh;

        public string ObjectiveId { get { return _objectiveId; } set { _objectiveId = value; } }
        public bool IsLeftSide { get { return _isLeftSide; } set { _isLeftSide = value; } }
        public int FloorInTower { get { return _floorInTower; } set { _floorInTower = value; } }
        public Renderer TintRenderer { get { return _tintRenderer; } set { _tintRenderer = value; } }

        /// <summary>
        /// Fetched from the tint renderer's MeshFilter on first access; Unity's bool check also
        /// refetches it after the mesh is destroyed.
        /// </summary>
        public Mesh EffectsMesh
        {
            get
            {
                if (!_effectsMesh)
                {
                    return _effectsMesh = _tintRenderer.GetComponent<MeshFilter>().sharedMesh;
                }

                return _effectsMesh;
            }
        }
        
        public Transform EffectsTransform
        {
            get { return _tintRenderer.transform; }
        }

        public string StageId
        {
            get { return _stageId; }
            set { _stageId = value; }
        }

        #region IPlatformGenerator Implementation

        public Transform Transform
        {
            get { return transform; }
        }

        public Vector3 Scale => _visualRoot.localScale;

        /// <summary>
        /// World-space width of the tint renderer's bounds along x, so it already includes scale.
        /// </summary>
        public float Length => _tintRenderer.bounds.size.x;

        /// <summary>
        /// Platforms with an objective id count as placed by hand; Setup does not mirror them, and
        /// only they can be hidden by Hide.
        /// </summary>
        public bool WasManuallyGenerated => !string.IsNullOrEmpty(ObjectiveId);

        #endregion

        private const float FadeTime = 1f;

        private void Start()
        {
            // Reading material gives this renderer its own material instance, so later shader
            // swaps affect this platform only.
            _defaultShader = _tintRenderer.material.shader;
        }

        public override string ToString()
        {
            // For objective A, floor 3, right side, this gives ObjectiveA-Level3:Right.
            return string.Format("Objective{0}-Level{1}:{2}", ObjectiveId, FloorInTower, IsLeftSide ? "Left" : "Right");
        }

        public override void StartObjective(IObjectiveSession session)
        {
            base.StartObjective(session);
            
            // Not immediate, so with a positive FadeTime the fade waits 1 second before starting.
            ActivateInternal(FadeTime, false);
            
            if (_levelTextTransform == null || !_useDynamicFloorNumberPlacement)
            {
                return;
            }

            // Slides the label from the x that Setup derived with 1.3 to the x derived with 0.92,
            // each floor delayed 0.2 seconds more; floor 3 starts after 0.6 seconds.
            float x = _levelTextTransform
                .GetScreenSpacePosition(new Vector2(0.92f, 0.5f), this.GetScreenManager().Canvas.worldCamera).x;
            
            _levelTextTransform.DOMoveX(x, 0.2f).SetEase(Ease.OutBack).SetDelay(_floorInObjective * 0.2f);
        }

        public bool IsPlatform(string stageId, string objectiveId, int level, bool leftSide)
        {
            // Matches only when all four keys agree; StageId reads the same field as _stageId.
            return StageId == stageId && _objectiveId == objectiveId && _floorInTower == level && _isLeftSide == leftSide;
        }

        private void ActivateInternal(float duration, bool immediate)
        {
            // Neutral profiles skip the fade-in, so in play mode their tint stays transparent from
            // SetColor and the default renderer stays visible.
            if (_colorProfile.IsNeutral)
            {
                return;
            }

            if (Application.isPlaying)
            {
                // Stops any running fade on this material so the new fade does not compete with an
                // older one.
                _tintRenderer.material.DOKill();
                // The delay is 1 second only for a non-immediate call with a positive duration;
                // Activate passes immediate, so its fade starts at once.
                float awaitTime = !immediate && duration > 0 ? 1f : 0;
                
                _tintRenderer.material
                    .DOFade(1f, duration)
                    .SetEase(Ease.OutBack)
                    .SetDelay(awaitTime)
                    .OnComplete(() =>
                    {
                        // Once the tint is opaque, the default renderer is hidden and the unlit
                        // shader is applied; ResetToColor undoes both.
                        if (_defaultRenderer != null)
                        {
                            _defaultRenderer.gameObject.SetActive(false);
                        }
                        
                        _tintRenderer.material.shader = ContentManager.Shaders.FoxUnlit;
                    });

                return;
            }

            // In edit mode the shared material is copied once, so tinting does not alter the asset
            // other renderers use.
            if (_editorTimeMaterial == null)
            {
                _editorTimeMaterial = new Material(_tintRenderer.sharedMaterial);
            }

            _tintRenderer.sharedMaterial = _editorTimeMaterial;
            _tintRenderer.sharedMaterial.color = _colorProfile.BaseColor;
        }
        
        [UsedImplicitly]
        private void OnDestroy()
        {
            // Stops tweens on the material so none keeps running against it after destruction.
            _tintRenderer.material.DOKill();
        }

        public void DestroyInEditor()
        {
            if (_editorTimeMaterial != null)
            {
                DestroyImmediate(_editorTimeMaterial);
            }
        }

        public void Setup(IStageSession session, int floorInObjective, int floorInTower, bool isLeftSide)
        {
            _session = session;
            _isLeftSide = isLeftSide;
            _floorInTower = floorInTower;
            _floorInObjective = floorInObjective;
            
            if (_levelText != null)
            {
                _levelText.SetText(floorInTower.ToString());
                // Only right-side platforms show the floor number.
                _levelText.gameObject.SetActive(!isLeftSide);
                
                if (_useDynamicFloorNumberPlacement)
                {
                    // Places the label at the x derived with 1.3 before the objective starts, then
                    // forces the rect transforms to update so the new position takes effect now.
                    float x = _levelTextTransform
                        .GetScreenSpacePosition(new Vector2(1.3f, 0.5f), this.GetScreenManager().Canvas.worldCamera).x;

                    _levelTextTransform.position = _levelTextTransform.position.ReplaceX(x);
                    _levelTextTransform.ForceUpdateRectTransforms();
                }
            }

            // Generated left-side platforms are mirrored by setting local z scale to -1;
            // hand-placed ones keep their scale.
            if (isLeftSide && !WasManuallyGenerated)
            {
                transform.localScale = new Vector3(transform.localScale.x, transform.localScale.y, -1);
            }
            
            Show();

            if (_propsPrefab == null)
            {
                return;
            }

            // In play mode props come from the session pool, which Destroy hands them back to;
            // outside play mode they are plain instances.
            if (Application.isPlaying)
            {
                _props = _session.PoolHandler.GetInstance<PlatformProps>(_propsPrefab, _visualRoot).GetComponent<PlatformProps>();
            }
            else
            {
                _props = Instantiate(_propsPrefab, _visualRoot).GetComponent<PlatformProps>();
            }
            
            _props.name = "Props";
            _props.Build(isLeftSide);
        }
        
        public void SetColor(IColorProfile color, bool isPending, bool autoActivateColor)
        {
            if (color == null)
            {
                return;
            }

            if (Application.isPlaying)
            {
                // Keeps the previous tint for Highlight, then applies the new base colour fully
                // transparent so ActivateInternal can fade it in.
                _startColor = _tintRenderer.material.color;
                var fullColor = color.BaseColor;
                fullColor.a = 0;
                _tintRenderer.material.color = fullColor;
            }
            
            _tintRenderer.gameObject.SetActive(true);

            _colorProfile = color;

            // Props are marked as a target only for non-neutral colours.
            if (!_colorProfile.IsNeutral && _props != null)
            {
                _props.SetAsTarget();
            }
            
            if (autoActivateColor)
            {
                Activate();
            }
        }
        
        public void Activate()
        {
            // Immediate, so the fade-in starts without the 1 second delay.
            ActivateInternal(FadeTime, true);
        }
        
        public void ResetToColor(IColorProfile color, float fadeTime)
        {
            // Stops running fades and restores the default renderer and shader before fading the
            // tint out over FadeTime.
            _tintRenderer.material.DOKill();
            
            if (_defaultRenderer != null)
            {
                _defaultRenderer.gameObject.SetActive(true);
            }
            
            _tintRenderer.material.shader = _defaultShader;

            _tintRenderer.material
                .DOFade(0f, FadeTime)
                .SetEase(Ease.OutBack)
                .OnComplete(() =>
                {
                    // The new colour is applied with autoActivateColor false, so it stays
                    // transparent until Activate or StartObjective fades it in.
                    SetColor(color, false, false);
                });
        }
        
        public void Freeze(float freezeTime)
        {
            
        }

        public void Unfreeze()
        {
            
        }
        
        public void ShowFriendsOnPlatform(IEnumerable<string> users)
        {
            // Creates one visualizer per user id, each moved to the last child of _friendsRoot; on
            // left-side platforms each is given x scale -1.
            foreach (string user in users)
            {
                FriendVisualizer visualizer = 
                    Instantiate(_friendVisualizerPrefab, _friendsRoot).GetComponent<FriendVisualizer>();

                if (IsLeftSide)
                {
                    visualizer.transform.localScale = new Vector3(-1f, 1f, 1f);
                }
                
                visualizer.Init(user);
                visualizer.transform.SetAsLastSibling();
            }
        }
        
        public void PassengerArrived(IPassenger passenger)
        {
            // Acts only if Highlight has run. It stops the pulse and eases the tint back to the
            // base colour over 0.3 seconds. The field is not cleared, so later arrivals repeat the
            // recolour.
            if (_highlightTween != null)
            {
                _highlightTween.Kill();
               _tintRenderer.material.DOColor(_colorProfile.BaseColor, 0.3f);
            }
        }

        public void ConfusedPassengerArrived(IPassenger passenger)
        {
            
        }

        public void PassengerLeft(IPassenger passenger)
        {
            
        }


        #region ISimplePoolable Implementation

        public void Show()
        {
            _tintRenderer.enabled = true;

            if (!_isSharedPlatform)
            {
                return;
            }

            // For shared platforms, snaps alpha to 0 and then runs a zero-length fade to 1,
            // leaving the tint opaque.
            _tintRenderer.material.DOKill();
            _tintRenderer.material.SetAlpha(0f);
            _tintRenderer.material.DOFade(1f, 0f);
        }

        public void Hide()
        {
            // Only hand-placed shared platforms are hidden; others stay visible.
            if (WasManuallyGenerated && _isSharedPlatform)
            {
                _tintRenderer.enabled = false;
            }
        }

        #endregion

        public void Highlight()
        {
            // Loops forever, pulsing between the current tint and _startColor over 0.6 seconds
            // each way, until PassengerArrived kills it.
            _highlightTween = 
                _tintRenderer.material
                .DOColor(_startColor, 0.6f)
                .SetLoops(-1, LoopType.Yoyo)
                .SetEase(Ease.InOutSine);
        }
        
        public override void Destroy()
        {
            base.Destroy();

            // Props go back to the session pool so another platform can reuse them.
            if (_props != null)
            {
                _session.PoolHandler.AddInstanceToPool(_props);
            }
        }
    }
}
