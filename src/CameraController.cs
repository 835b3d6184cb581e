using UnityEngine;

/// <summary>
/// Follows the monster at a fixed offset and shakes when something hits.
/// </summary>
public class CameraController : MonoBehaviour
{
    public Camera cam;
    public Vector3 deltaPos;

    private float shakeTime;
    private float shakePower;

    /// <summary>
    /// The rocket's blast shakes longer and harder than a wall hit.
    /// </summary>
    public void BombDropped()
    {
        Shake(1f, 0.5f);
    }

    public void WallHitted()
    {
        Shake(0.3f, 0.15f);
    }

    private void Shake(float time, float power)
    {
        shakeTime = time;
        shakePower = power;
    }

    void LateUpdate()
    {
        Vector3 shift = Vector3.zero;
        if (shakeTime > 0)
        {
            shakeTime -= Time.deltaTime;
            shift = new Vector3(Random.Range(-shakePower, shakePower), Random.Range(-shakePower, shakePower), Random.Range(-shakePower, shakePower));
        }
        transform.position = GameController.runtime.monster.transform.position + deltaPos + shift;
    }
}
