/*
 * Places a passenger visual for the end-of-level celebration. The serialized type and color ids
 * are looked up in the content data, the matching prefab is instantiated as a child of this
 * object, and its IPassengerVisual is configured for the celebration. Setup takes visuals from the
 * current session's stage. SetupForCrownScene takes them from the last tower stage and resets the
 * child's local scale and rotation.
 */
using System.Linq;
using JetBrains.Annotations;
using Valdaro.Core;
using UnityEngine;
using UnityEngine.Audio;

namespace Valdaro.Visuals
{
    public class CelebrationPassenger : Fox.NorreVio
    {
        [PassengerColorId]
        [UsedImplicitly]
        [SerializeField]
        private string _color;
        [PassengerTypeId]
        [UsedImplicitly]
        [SerializeField]
        private string _type;
        [UsedImplicitly]
        [SerializeField]
        private Mesh _passengerMesh;
        [UsedImplicitly]
        [SerializeField]
        private AudioMixerGroup _endSectionGroup;

        public string Color
        {
            get { return _color; }
        }

        public string Type
        {
            get { return _type; }
        }

        public void Setup(AudioMixerGroup endSectionGroup)
        {
            var gameManager = this.GetGameManager();
            // First throws if no type or color matches the serialized id, so a bad id fails here,
            // before the try block.
            var passengerType = ContentManager.Passengers.PassengerTypes.First(c => c.Id == _type);
            var passengerColor = ContentManager.Passengers.PassengerColors.First(c => c.Id == _color);
            PassengerVisuals passengerVisual;
            try
            {
                // Any exception from this lookup is logged and ends setup without spawning
                // anything.
                passengerVisual = gameManager.Session.CurrentStage.Stage.GetVisualsForType(passengerType.Id);
            }
            catch (System.Exception e)
            {
                Debug.LogError("No passenger of type " + passengerType.Id + " was found in the current stage. " + e.Message);
                return;
            }
            var obj = Instantiate(passengerVisual.Prefab, transform.position, Quaternion.identity);
            // Setting the parent after instantiation keeps the spawned object at this object's
            // world position.
            obj.transform.parent = transform;
            GetInterface<IPassengerVisual>(obj.transform).SetupForCelebration(gameManager.StageSession, passengerColor, endSectionGroup, false);
        }

        public void SetupForCrownScene(AudioMixer endSectionGroup)
        {
            var gameManager = this.GetGameManager();
            var passengerType = ContentManager.Passengers.PassengerTypes.First(c => c.Id == _type);
            var passengerColor = ContentManager.Passengers.PassengerColors.First(c => c.Id == _color);
            PassengerVisuals passengerVisual;
            try
            {
                passengerVisual = ContentManager.Stages.TowerStages.Last().GetVisualsForType(passengerType.Id);
            }
            catch (System.Exception e)
            {
                Debug.LogError("No passenger of type " + passengerType.Id + " was found in the current stage. " + e.Message);
                return;
            }
            var obj = Instantiate(passengerVisual.Prefab, transform.position, Quaternion.identity);
            obj.transform.parent = transform;
            obj.transform.localScale = Vector3.one;
            obj.transform.localRotation = Quaternion.identity;
            // Unlike Setup, this passes the serialized mixer group and true as the last argument.
            GetInterface<IPassengerVisual>(obj.transform).SetupForCelebration(gameManager.StageSession, passengerColor, _endSectionGroup, true);
        }
        
        [UsedImplicitly]
        private void OnDrawGizmos()
        {
            // The preview is drawn only in edit mode. It shows the passenger mesh at a fixed scale
            // and a small sphere in the passenger color, 1.35 units above this object.
            if (Application.isPlaying)
                return;
            Gizmos.DrawMesh(_passengerMesh, Position, Quaternion.LookRotation(Vector3.up), new Vector3(3.984912f, 3.984912f, 3.984912f));
            Gizmos.color = ContentManager.Passengers.PassengerColors.First(c => c.Id == _color).BaseColor;
            Gizmos.DrawSphere(new Vector3(transform.position.x, transform.position.y + 1.35f, transform.position.z), 0.075f);
        }
    }
}
