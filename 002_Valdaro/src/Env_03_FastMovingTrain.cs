/*
 * Runs a train sideways and respawns it. Each frame it moves along x by direction times the
 * current speed until it has covered maxDistance. Then it picks a new speed, start x and one of
 * four heights, resets the counter and starts again.
 */
using UnityEngine;

public class Env_03_FastMovingTrain : MonoBehaviour
{
    public float speed;
    private float bufferSpeed;
    private float distance;
    public int direction;
    private float bufferxpos;
    private float bufferypos;
    private float maxDistance = 50f;

    void Start()
    {
        bufferSpeed = speed;
        bufferxpos = transform.position.x;
        bufferypos = transform.position.y;
    }

    void Update()
    {
        if (Mathf.Abs(distance) < maxDistance)
        {
            var deltaTime = Time.deltaTime;
            transform.Translate(direction * bufferSpeed * deltaTime, 0f, 0f); // Direction -1 or 1
            distance = distance + (bufferSpeed * deltaTime); // Keep track of how far mover went
        }
        else
        {
            // Round(Random.value * 6) is 0 to 6, so with speed 20 the new speed is 14 to 20.
            bufferSpeed = speed - Mathf.Round((Random.value * 6));
            // Abs keeps the magnitude positive so that multiplying by direction alone chooses the
            // side; the offset adds up to 50 units.
            var xpos = Mathf.Abs(bufferxpos) + Random.value * 50f;
            // Round(Random.value * 3) is 0 to 3, so with a start y of 1 the train lands at 1,
            // 4.29, 7.58 or 10.87.
            var ypos = bufferypos + (Mathf.Round(Random.value * 3) * 3.29f); // 3.29 unit is height difference between each elevator ride.. elevator ride height is 3.09
            var zpos = transform.position.z;
            transform.position = new Vector3(xpos * direction, ypos, zpos);
            distance = 0f;
            // The next run length grows with the start offset: xpos 60 gives maxDistance 95.
            maxDistance = 35f + xpos;
        }
    }
}
