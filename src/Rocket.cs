/*
 * Flies a rocket down to the monster in its camera's viewport space over time seconds, then calls
 * RocketArrived once.
 */
using UnityEngine;

public class Rocket : MonoBehaviour
{
    public float time;
    public float dz;

    private float passedTime;
    private float startY;
    private Monster target;

    void Start()
    {
        target = GameController.runtime.monster;
        startY = 1.4f;
    }

    void Update()
    {
        passedTime += Time.deltaTime;
        var percent = passedTime / time;

        var pos = target.cam.cam.WorldToViewportPoint(target.transform.position);
        // Height eases from viewport 1.4, above the view, to the monster's; with the monster at
        // 0.3, halfway gives 0.3 + 1.1 × 0.5 = 0.85.
        pos.y = pos.y + (startY - pos.y) * (1 - percent);
        pos.z--;
        transform.position = target.cam.cam.ViewportToWorldPoint(pos);

        if (percent > 1)
        {
            enabled = false;
            GameController.runtime.RocketArrived();
        }
    }
}
