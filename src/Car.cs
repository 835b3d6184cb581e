using UnityEngine;

/// <summary>
/// A parked car: the intact model, the broken one and the bang shown when the monster crushes it.
/// </summary>
public class Car : MonoBehaviour
{
    public GameObject bangEffects;
    public GameObject car;
    public GameObject brokenCar;
}
