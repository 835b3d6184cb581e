/*
 * Holds the monster's scene references, speed, current cell and state, where the UI_Info values
 * share the enum with play states; BuildingHitFinished ends a building hit by playing Idle and
 * turning the monster 180 degrees about y.
 */
using System.Collections.Generic;
using UnityEngine;

public class Monster : MonoBehaviour
{
    public Vector3 speed;
    public CameraController cam;
    public GameObject egg;
    public Animation anim;
    public QuadAnim tankLaserExplosion;
    public List<AudioSource> audioSources;

    public State state = State.Running;

    public Cell curCell;

    public GameObject rocketExplosion;

    public enum State
    {
        Running,
        WaitingForTurn,
        Dying,
        GameOver,

        UI_Info_1,
        UI_Info_2,
        UI_Info_3,
        UI_Info_4,
    }

    public void BuildingHitFinished()
    {
        anim.Play("Idle");
        var angles = transform.localRotation.eulerAngles;
        angles.y += 180;
        transform.localRotation = Quaternion.Euler(angles);
    }
}
