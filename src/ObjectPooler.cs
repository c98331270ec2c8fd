/*
 * Pre-creates inactive copies of each configured prefab and hands them out by name, so spawning
 * reuses objects instead of instantiating new ones. Awake keeps one instance reachable through
 * Singleton, and Start fills one queue per pool, so spawn calls work only after that Start has
 * run. Each spawn takes the object at the front of its queue and puts it straight back at the end.
 * A pool therefore cycles through a fixed set and, once every copy has been used, starts moving
 * the oldest one again.
 */
using System.Collections.Generic;
using UnityEngine;

//Object pooler script to prevent frequent instantiations
public class ObjectPooler : MonoBehaviour
{
    [System.Serializable]
    public class Pool
    {
        public string tag;

        public GameObject prefab;

        public int size;
    }

    public Dictionary<string, Queue<GameObject>> _poolDictionary;

    public List<Pool> _pools;

    private static ObjectPooler _singleton;

    public static ObjectPooler Singleton
    {
        get
        {
            if (_singleton == null)
            {
                Debug.Log("Missing Object Pooler!");
            }

            return _singleton;
        }

        private set
        {
            _singleton = value;
        }
    }

    //Singleton instance
    private void Awake()
    {
        // A second pooler destroys its whole GameObject and leaves the first instance in place.
        if (_singleton != null && _singleton != this)
        {
            Destroy(gameObject);
            return;
        }

        _singleton = this;
    }

    private void Start()
    {
        _poolDictionary = new Dictionary<string, Queue<GameObject>>();

        //Duplicate objects according to length
        foreach (Pool pool in _pools)
        {
            //Dequeued tag name matches the gameobject name
            pool.tag = pool.prefab.name;

            Queue<GameObject> objectPool = new Queue<GameObject>();

            for (int i = 0; i < pool.size; i++)
            {
                GameObject poolObject = Instantiate(pool.prefab);

                //Move the model outside the scene
                poolObject.transform.position = Vector3.zero + Vector3.up * 50;

                // Copies start inactive and parked 50 units above the origin until a spawn moves
                // them.
                poolObject.SetActive(false);

                objectPool.Enqueue(poolObject);
            }

            // Keys are prefab names, so two pools with the same prefab make Dictionary.Add throw
            // on the duplicate key.
            _poolDictionary.Add(pool.tag, objectPool);
        }
    }

    public GameObject SpawnFromPool(string tag, Vector3 position)
    {
        if (!_poolDictionary.ContainsKey(tag))
        {
            Debug.LogWarning("Pool with tag " + tag + " doesn't exist.");

            return null;
        }

        // A pool of size 0 has an empty queue, and Dequeue then throws. Example: with size 3, the
        // fourth spawn returns the first copy again and moves it to the new position, even if that
        // copy is still in use.
        GameObject spawnedObject = _poolDictionary[tag].Dequeue();

        spawnedObject.transform.position = position;
        spawnedObject.SetActive(true);
        _poolDictionary[tag].Enqueue(spawnedObject);

        return spawnedObject;
    }

    //Example: spawn a vfx prefab that destroys itself on a given position and rotation, and not parented to anyone
    public GameObject SpawnFromPool(string tag, Vector3 position, Quaternion rotation)
    {
        if (!_poolDictionary.ContainsKey(tag))
        {
            Debug.LogWarning("Pool with tag " + tag + " doesn't exist.");

            return null;
        }

        GameObject spawnedObject = _poolDictionary[tag].Dequeue();

        spawnedObject.transform.position = position;
        spawnedObject.transform.rotation = rotation;
        spawnedObject.SetActive(true);
        _poolDictionary[tag].Enqueue(spawnedObject);

        return spawnedObject;
    }

    public GameObject SpawnOnCanvas(string tag, Vector3 position)
    {
        if (!_poolDictionary.ContainsKey(tag))
        {
            Debug.LogWarning("Pool with tag " + tag + " doesn't exist.");

            return null;
        }

        GameObject spawnedObject = _poolDictionary[tag].Dequeue();

        //Enable the object
        spawnedObject.SetActive(true);
        // The position goes into the RectTransform's localPosition, so it is relative to the
        // object's parent rather than in world space.
        spawnedObject.GetComponent<RectTransform>().localPosition = position;

        _poolDictionary[tag].Enqueue(spawnedObject);

        return spawnedObject;
    }

    public GameObject DisableFromPool(string tag)
    {
        if (!_poolDictionary.ContainsKey(tag))
        {
            Debug.LogWarning("Pool with tag " + tag + " doesn't exist.");

            return null;
        }

        // Deactivates the copy at the front of the queue, the one least recently taken from it,
        // and rotates it to the back as a spawn does.
        GameObject spawnedObject = _poolDictionary[tag].Dequeue();

        //Disable the object
        spawnedObject.SetActive(false);

        _poolDictionary[tag].Enqueue(spawnedObject);

        return spawnedObject;
    }
}
