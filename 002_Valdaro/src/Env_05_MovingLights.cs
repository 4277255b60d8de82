/*
 * Sways an object about its z axis. Start tilts it to -3 or 3 degrees at random, with a matching
 * phase of 0 or 180. Update then adds 10 times sin(phase) times deltaTime degrees each frame and
 * advances the phase.
 */
using UnityEngine;

public class Env_05_MovingLights : MonoBehaviour
{
    private float angle;
    private float speed;
    // Start is called before the first frame update
    void Start()
    {
        if (Random.value < 0.5f)
        {
            transform.rotation = Quaternion.Euler(new Vector3(0, 0, -3f));
            angle = 0;
        }
        else
        {
            transform.rotation = Quaternion.Euler(new Vector3(0, 0, 3f));
            angle = 180;
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Wrapping keeps the phase near 0 to 360 so the float does not grow without bound.
        if (angle > 360)
            angle = angle - 360f;
        var deltaTime = Time.deltaTime;
        speed = 10f * Mathf.Sin(angle * Mathf.PI / 180) * deltaTime;
        transform.rotation = Quaternion.Euler(new Vector3(0, 0, transform.rotation.eulerAngles.z + speed));
        // The phase grows per frame rather than per second, so one sway cycle takes about 257
        // frames (360 / 1.4) at any frame rate.
        angle = angle + 1.4f;
    }
}
