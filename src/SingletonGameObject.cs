using UnityEngine;

/// <summary>
/// A behaviour with one instance, made on first use on its own object that survives scene loads.
/// </summary>
public class SingletonGameObject<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T instance;

    public static T Instance
    {
        get
        {
            if (instance == null)
            {
                GameObject go = new GameObject(typeof(T).Name);
                instance = go.AddComponent<T>();
                DontDestroyOnLoad(go);
            }
            return instance;
        }
    }

    public static bool IsAlive()
    {
        return instance != null;
    }
}
