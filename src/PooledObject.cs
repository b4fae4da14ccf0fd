using UnityEngine;

/// <summary>
/// This component is added to objects that are spawned by a SimpleObjectPool. It's used to refer back to the object's
/// parent pool for returning objects.
/// </summary>
public class PooledObject : MonoBehaviour
{
    /// <summary>
    /// Pool to which this object belongs
    /// </summary>
    public SimpleObjectPool pool;
}
