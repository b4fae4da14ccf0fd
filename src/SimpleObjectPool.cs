using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Very basic object pooler class. All game objects must share exactly the same prefab.
/// </summary>
public class SimpleObjectPool : MonoBehaviour
{
    /// <summary>
    /// The prefab that this object pool uses to make new things
    /// </summary>
    public GameObject prefab;

    /// <summary>
    /// Collection of currently inactive instances of the prefab
    /// </summary>
    private Stack<GameObject> inactiveInstances = new Stack<GameObject>();

    /// <summary>
    /// Returns an instance of the prefab, either by creating one or by re-using one from the inactiveInstances pool.
    /// </summary>
    /// <returns>A game object.</returns>
    public GameObject GetObject()
    {
        GameObject spawnedGameObject;

        if (inactiveInstances.Count > 0)
        {
            spawnedGameObject = inactiveInstances.Pop();
        }
        else
        {
            // No inactive instances to reuse, so create a new one.
            spawnedGameObject = GameObject.Instantiate(prefab);

            // Add the PooledObject component to it so that we know which pool it belongs to.
            PooledObject pooledObject = spawnedGameObject.AddComponent<PooledObject>();
            pooledObject.pool = this;
        }

        // Put it at the root of the hierarchy (just to be tidy).
        spawnedGameObject.transform.SetParent(null);

        // Make it active this time round.
        spawnedGameObject.SetActive(true);

        return spawnedGameObject;
    }

    /// <summary>
    /// Return an object to the pool (rather than destroying it).
    /// </summary>
    public void ReturnObject(GameObject toReturn)
    {
        PooledObject pooledObject = toReturn.GetComponent<PooledObject>();

        if (pooledObject != null && pooledObject.pool == this)
        {
            // Re-parent it under this object to keep the hierarchy tidy
            toReturn.transform.SetParent(this.transform);

            // Disable it so it doesn't appear in the scene and doesn't receive Update calls.
            toReturn.SetActive(false);

            // Add it to the inactive collection so that it can be used again.
            inactiveInstances.Push(toReturn);
        }
        else
        {
            Debug.LogWarning(toReturn.name + " was returned to a pool it wasn't spawned from! Destroying.");
            Destroy(toReturn);
        }
    }
}
