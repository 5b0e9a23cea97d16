/*
 * Keeps reusable instances of UI prefabs, one list per prefab keyed by the prefab's instance ID.
 * GetGameObject hands back the first inactive instance in that list, moving and activating it, and
 * instantiates a new child of the pool only when all are in use. Releasing just deactivates an
 * instance, at once or after a delay, which frees it for the next request; instances are never
 * destroyed or removed from their list.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

namespace QuavoNor
{
    public class UiObjectPool : SingletonBaseBehaviour<UiObjectPool>
    {
        /// <summary>
        /// The key is the prefab's GetInstanceID, which is also the key GetGameObjectList expects.
        /// </summary>
        private Dictionary<int, List<GameObject>> pooledGameObjects = new Dictionary<int, List<GameObject>>();

        public GameObject GetGameObject(GameObject prefab)
        {
            return GetGameObject(prefab, Vector3.zero, Quaternion.identity);
        }

        public GameObject GetGameObject(GameObject prefab, Vector3 position, Quaternion rotation)
        {
            int key = prefab.GetInstanceID();
            if (!pooledGameObjects.ContainsKey(key))
            {
                pooledGameObjects.Add(key, new List<GameObject>());
            }

            List<GameObject> objects = pooledGameObjects[key];

            GameObject result = null;

            for (int i = 0; i < objects.Count; ++i)
            {
                result = objects[i];
                // An instance that is inactive in the hierarchy counts as free.
                if (!result.activeInHierarchy)
                {
                    result.transform.position = position;
                    result.transform.rotation = rotation;

                    result.SetActive(true);

                    return result;
                }
            }

            result = UnityEngine.Object.Instantiate(prefab, position, rotation);
            // New instances are named after the prefab and their list index, three digits wide:
            // the fourth instance of a prefab named Item becomes Item(003).
            result.name = prefab.name + "(" + string.Format("{0:D3}", objects.Count) + ")";
            result.transform.SetParent(transform);

            objects.Add(result);

            result.SetActive(true);

            return result;
        }

        public void ReleaseGameObject(GameObject go, float waitTime)
        {
            // The instance stays active during the wait, so it is not handed out again until it is
            // deactivated.
            StartCoroutine(releaseGameObjectWait(go, waitTime));
        }

        //  同フレームで待機状態にすると配置順が不定の状態で変な位置に出ることがあるので時間差で非アクティブにする
        private IEnumerator releaseGameObjectWait(GameObject go, float waitTime)
        {
            yield return new WaitForSeconds(waitTime);
            go.SetActive(false);
        }

        public void ReleaseGameObject(GameObject go)
        {
            go.SetActive(false);
        }

        public List<GameObject> GetGameObjectList(int key)
        {
            // Returns null, not an empty list, for a prefab that was never requested.
            if (!pooledGameObjects.ContainsKey(key)) return null;

            return pooledGameObjects[key];
        }
    }
}
