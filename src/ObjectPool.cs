/*
 * Reuses GameObjects instead of instantiating new ones. Clones are grouped by the prefab's
 * instance ID, and any inactive clone in a group counts as free. So releasing an object only
 * deactivates it, and the next GetGameObject call for the same prefab picks it up again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace QuavoNor
{
    public class ObjectPool : SingletonBaseBehaviour<ObjectPool>
    {
        /// <summary>
        /// Maps a prefab's GetInstanceID to every clone made from it, active or not.
        /// </summary>
        private Dictionary<int, List<GameObject>> pooledGameObjects = new Dictionary<int, List<GameObject>>();

        public GameObject GetGameObject(GameObject prefab)
        {
            return GetGameObject(prefab, Vector3.zero, Quaternion.identity);
        }

        public GameObject GetGameObject(GameObject prefab, Vector3 position, Quaternion rotation)
        {
            int id = prefab.GetInstanceID();

            if (!pooledGameObjects.ContainsKey(id))
            {
                pooledGameObjects.Add(id, new List<GameObject>());
            }

            List<GameObject> pool = pooledGameObjects[id];

            GameObject clone = null;
            // Hands out the first inactive clone found, repositioned and reactivated.
            for (int i = 0; i < pool.Count; ++i)
            {
                clone = pool[i];

                if (!clone.activeInHierarchy)
                {
                    clone.transform.position = position;
                    clone.transform.rotation = rotation;

                    clone.SetActive(true);

                    return clone;
                }
            }

            // No free clone exists, so the pool grows by one.
            clone = GameObject.Instantiate(prefab, position, rotation);
            // Numbers clones by creation order: the fourth clone gets the prefab name plus
            // "(003)".
            clone.name = prefab.name + "(" + string.Format("{0:D3}", pool.Count) + ")";
            // Parents the new clone under the pool object so all pooled objects sit in one
            // hierarchy.
            clone.transform.parent = this.transform;
            pool.Add(clone);

            clone.SetActive(true);

            return clone;
        }

        public void ReleaseGameObject(GameObject go, float waitTime)
        {
            StartCoroutine(releaseGameObjectWait(go, waitTime));
        }

        public void ReleaseGameObject(GameObject go)
        {
            go.SetActive(false);
        }

        /// <summary>
        /// The key is a prefab's instance ID; null means no clone of that prefab was ever
        /// requested.
        /// </summary>
        public List<GameObject> GetGameObjectList(int key)
        {
            if (!pooledGameObjects.ContainsKey(key))
            {
                return null;
            }

            return pooledGameObjects[key];
        }

        /// <summary>
        /// Deactivates after waitTime seconds, which makes the object available for reuse again.
        /// </summary>
        private IEnumerator releaseGameObjectWait(GameObject go, float waitTime)
        {
            yield return new WaitForSeconds(waitTime);
            go.SetActive(false);
        }
    }
}
