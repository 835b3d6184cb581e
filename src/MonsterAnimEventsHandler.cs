/*
 * Forwards BuildingHitFinished to the assigned Monster.
 */
using UnityEngine;

public class MonsterAnimEventsHandler : MonoBehaviour
{
    public Monster monster;

    public void BuildingHitFinished()
    {
        monster.BuildingHitFinished();
    }
}
