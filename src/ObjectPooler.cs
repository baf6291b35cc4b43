/*
 * Keeps a reusable set of copies of pooledObject: Start creates pooledAmount inactive copies at
 * this object's position, and GetPooledObject hands out an inactive one, growing the pool when
 * every copy is in use.
 */
using System.Collections.Generic;
using UnityEngine;

public class ObjectPooler : MonoBehaviour
{
    public GameObject pooledObject;
    public int pooledAmount;

    List<GameObject> pooledObjects;

    void Start()
    {
        pooledObjects = new List<GameObject>();
        for (int i = 0; i < pooledAmount; i++)
        {
            GameObject obj = Instantiate(pooledObject, transform.position, Quaternion.identity);
            obj.SetActive(false);
            pooledObjects.Add(obj);
        }  
    }

    /// <summary>
    /// The copy is returned still inactive, so the caller must activate it, or the next call
    /// returns the same one.
    /// </summary>
    public GameObject GetPooledObject()
    {
        for (int i = 0; i < pooledObjects.Count; i++)
        {
            if (!pooledObjects[i].activeInHierarchy)
            {
                return pooledObjects[i];
            }
        }

        GameObject obj = Instantiate(pooledObject, transform.position, Quaternion.identity);
        obj.SetActive(false);
        pooledObjects.Add(obj);

        return obj;
    }
}
