/*
 * Turns its object every frame so it faces the same way as the game camera, with the camera's up
 * as its up, keeping flat sprites or labels square to the view.
 */
using Valdaro.Core;
using UnityEngine;

namespace Valdaro.UI
{
    public class CameraFacingBillboard : MonoBehaviour {
         
        // Expose the camera in the inspector
        public Camera m_Camera;

        void Awake()
        {
            // Awake replaces any camera assigned in the inspector with the game manager's camera.
            m_Camera = this.GetGameManager().GameCamera.Camera;
        }
        
        void Update() {
            transform.LookAt(transform.position + m_Camera.transform.rotation * Vector3.forward,
                m_Camera.transform.rotation * Vector3.up);             
        }
    }
}
