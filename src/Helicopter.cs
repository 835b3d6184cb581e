/*
 * Moves toward the monster in the horizontal plane until within minDistance, and faces it with
 * pitch and roll held to 10 degrees.
 */
using UnityEngine;

public class Helicopter : MonoBehaviour
{
    public float speed;
    public float minDistance;

    void Update()
    {
        var dir = GameController.runtime.monster.transform.position - transform.position;
        dir.y = 0;
        if (dir.magnitude > minDistance)
        {
            transform.position += dir.normalized * Time.deltaTime * speed;
        }
        transform.LookAt(GameController.runtime.monster.transform, Vector3.up);
        var angles = transform.rotation.eulerAngles;
        // DeltaAngle maps, for example, 350 to -10 before clamping, so small tilts either way keep
        // their sign.
        angles.x = Mathf.Clamp(Mathf.DeltaAngle(0, angles.x), -10, 10);
        angles.z = Mathf.Clamp(Mathf.DeltaAngle(0, angles.z), -10, 10);
        transform.rotation = Quaternion.Euler(angles);
    }
}
