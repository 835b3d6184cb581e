/*
 * Loads the "Main" scene as soon as it starts.
 */
using UnityEngine;

public class Temp : MonoBehaviour
{
    void Start()
    {
        Application.LoadLevel("Main");
    }
}
