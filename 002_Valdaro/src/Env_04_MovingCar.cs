using UnityEngine;

public class Env_04_MovingCar : MonoBehaviour
{
    public float speed;
    private float distance;
    public int direction;
    private float maxDistance = 5.0f;

    void Start()
    {
        var xpos = 2.67f;
        // Picks one of four rows: -0.47, 2.82, 6.11 or 9.40.
        var ypos = (Mathf.Round(Random.value * 3) * 3.29f) - 0.47f; // 3.29 unit is height difference between each elevator ride.. elevator ride height is 3.09
        var zpos = transform.position.z;
        transform.position = new Vector3(xpos * direction, ypos, zpos);
    }

    void Update()
    {
        if (Mathf.Abs(distance) < maxDistance)
        {
            var deltaTime = Time.deltaTime;
            // Also climbs at one eighth of the speed, upward whichever way it drives.
            transform.Translate(direction * speed * deltaTime, Mathf.Abs(speed /8f) * deltaTime, 0f); // Direction -1 or 1
            distance = distance + (speed * deltaTime); // Keep track of how far mover went
        }
        else
        {
            var xpos = 2.67f;
            var ypos = (Mathf.Round(Random.value * 3) * 3.29f) - 0.47f; // 3.29 unit is height difference between each elevator ride.. elevator ride height is 3.09
            var zpos = transform.position.z;
            transform.position = new Vector3(xpos * direction, ypos, zpos);
            distance = 0f;
            // After the first run the budget is always 7.67 instead of the initial 5.
            maxDistance = 5f + xpos;
        }
    }
}
