/*
 * A poolable stage backdrop that exposes its renderer and resets each parallax layer to 0 when
 * returned to the pool, so a reused background starts from the same state.
 */
using System.Collections.Generic;
using Fox;
using JetBrains.Annotations;
using UnityEngine;

namespace Valdaro.Visuals
{
    public class StageBackground : SimplePoolable
    {
        [UsedImplicitly, SerializeField]
        private Renderer _renderer;
        
        [UsedImplicitly, SerializeField]
        private List<ParallaxBackground> _parallaxBackgrounds;

        public Renderer Renderer
        {
            get { return _renderer; }
        }
        
        public override void PoolNow(Transform poolRoot)
        {
            base.PoolNow(poolRoot);
            
            // Runs after the base pooling step, once per listed parallax layer.
            foreach (ParallaxBackground spinningPropeller in _parallaxBackgrounds)
            {
                spinningPropeller.Reset(0f);
            }
        }
        
        /// <summary>
        /// Unity calls Reset in the editor when the component is added or reset; it fills the
        /// renderer from the first child Renderer and the layer list with GetComponentList.
        /// </summary>
        private void Reset()
        {
            _renderer = GetComponentInChildren<Renderer>();
            _parallaxBackgrounds = GetComponentList<ParallaxBackground>();
        }
    }
}
