/*
 * Reuses GameObject instances per prefab: GetInstance hands out a free instance of that prefab or
 * instantiates a new one, and ReturnInstance marks it free and deactivates it. Lookups scan the
 * whole list, which never shrinks.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ObjectPool
{
    private List<Pair> instances = new List<Pair>();

    public GameObject GetInstance(GameObject prefab)
    {
        var p = instances.FirstOrDefault(a => a.prefab == prefab && a.isFree);
        if (p == null)
        {
            p = new Pair();
            p.prefab = prefab;
            p.instance = GameObject.Instantiate(prefab);
            instances.Add(p);
        }
        p.instance.SetActive(true);
        p.isFree = false;
        return p.instance;
    }

    /// <summary>
    /// Expects an instance obtained from GetInstance.
    /// </summary>
    public void ReturnInstance(GameObject instance)
    {
        var p = instances.FirstOrDefault(a => a.instance == instance);
        p.isFree = true;
        p.instance.SetActive(false);
    }

    public class Pair
    {
        public GameObject prefab;
        public GameObject instance;
        public bool isFree;
    }
}
