/*
 * Supplies the generic content library with lift profiles and holds lift-related assets: the
 * attributes display prefab, the movement curves and default visuals per lift id. Contents prefers
 * RuntimeContent once external data has been read and that list has entries, and otherwise falls
 * back to the serialized _lifts. When an item is read, its Visual is reassigned from
 * DefaultVisuals by id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fox.Helpers;
using JetBrains.Annotations;
using UnityEngine;

namespace Valdaro.Core
{
    
    public class LiftLibrary: GenericContentLibrary<LiftProfile, LiftConstants>
    {
        [SerializeField] [UsedImplicitly] private GameObject _liftAttributesDisplayPrefab;
        [SerializeField] [UsedImplicitly] private List<LiftProfile> _lifts;
        [SerializeField] [UsedImplicitly] private LiftMovement _curves;
        [SerializeField] [UsedImplicitly] private List<PrefabSetup> _defaultVisuals;

        public GameObject LiftAttributesDisplayPrefab
        {
            get => _liftAttributesDisplayPrefab;
            set => _liftAttributesDisplayPrefab = value;
        }

        public List<PrefabSetup> DefaultVisuals
        {
            get => _defaultVisuals;
            set => _defaultVisuals = value;
        }

        public List<LiftProfile> Lifts => _lifts;

        public LiftMovement Curves
        {
            get => _curves;
            set => _curves = value;
        }

        protected override List<LiftProfile> Contents
        {
            get
            {
                // All three checks must pass. A read that produced an empty or null runtime list
                // still serves the serialized _lifts.
                if (HasReadExternal && RuntimeContent != null && RuntimeContent.Any())
                {
                    return RuntimeContent;
                }
                
                return _lifts;
            }
        }

        protected override void ReadItem(LiftProfile source, LiftProfile external)
        {
            // The external argument is not used, so the visual always comes from this library's
            // own setups.
            source.Visual = GetVisualFor(source.Id);
        }

        public GameObject GetVisualFor(string id)
        {
            // Uses the setup whose Id matches, or the first entry when none does. First throws if
            // DefaultVisuals is empty, and a null list throws as well.
            return (DefaultVisuals.FirstOrDefault(l => l.Id == id)
                    ?? DefaultVisuals.First()).Prefab;
        }

        [Serializable]
        public class PrefabSetup
        {
            [LiftId] public string Id;
            public GameObject Prefab;
        }
    }

}
