/*
 * Each frame copies the monster camera's rotation while a monster exists.
 */
using UnityEngine;

public class LookAtMonsterCamera : MonoBehaviour
{
    void Update()
    {
        if (GameController.runtime.monster != null)
        {
            transform.rotation = GameController.runtime.monster.cam.transform.rotation;
        }
    }
}
