/*
 * Plays pooled particle effects chosen by label. OnAwake copies PrefabList into a dictionary keyed
 * by the integer label. Play looks up the prefab, takes an instance from ObjectPool at the given
 * position plus the prefab's own localPosition, and starts it; non-looping systems are released
 * back to the pool after 1.5 times their duration. PlayDelayed waits in a coroutine before taking
 * the same path, and Stop halts an instance and returns it to the pool.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

namespace QuavoNor
{
    public class EffectManager : SingletonBaseBehaviour<EffectManager>
    {
        [SerializeField]
        public List<EffectData> PrefabList = new List<EffectData>();

        private Dictionary<int, EffectModule> dataDict;
        private GameObject effObject;
        private float duration;


        public override void OnAwake()
        {
            this.dataDict = new Dictionary<int, EffectModule>();
            this.effObject = null;
            this.duration = 0f;

            if (this.PrefabList.Count > 0) {
                foreach (EffectData data in this.PrefabList) {
                    // Dictionary.Add throws on a duplicate key, so two entries with the same Label
                    // stop OnAwake at that entry.
                    this.dataDict.Add(data.Label, data.Prefab);
                }
            }
        }

        /// <summary>
        /// エフェクト再生 回転なし版.
        /// </summary>
        /// <param name="label">Label.</param>
        /// <param name="pos">Position.</param>
        /// <param name="endAction">End action.</param>
        public GameObject Play(EffectLabel label, Vector3 pos, UnityAction endAction = null, float delay = 0f)
        {
            return this.Play(label, pos, Quaternion.identity, endAction, delay);
        }

        /// <summary>
        /// エフェクト再生 回転あり版.
        /// </summary>
        /// <param name="label">Label.</param>
        /// <param name="pos">Position.</param>
        /// <param name="rot">Rotation.</param>
        /// <param name="endAction">End action.</param>
        public GameObject Play(EffectLabel label, Vector3 pos, Quaternion rot, UnityAction endAction = null, float delay = 0f)
        {
            // The EffectLabel's numeric value must equal an EffectData.Label in PrefabList to be
            // found.
            int lb = (int) label;

            GameObject goPrefab = null;

            if (dataDict.ContainsKey(lb)) {
                goPrefab  = this.dataDict[lb].gameObject;
            }

            // An unknown label, or a prefab reference that is null or destroyed, returns null
            // without touching the pool.
            if (!goPrefab) {
                return null;
            }

            // The offset is added unrotated: a prefab at localPosition (0,1,0) played at (2,0,0)
            // spawns at (2,1,0), whatever rot is.
            var addPos = goPrefab.transform.localPosition;

            this.effObject = SingletonBaseBehaviour<ObjectPool>.Instance.GetGameObject(goPrefab, pos + addPos, rot);

            if (!this.effObject) {
                return null;
            }

            // Pooled instances may keep a scale set by PlayDelayed, so every play starts from 1.
            this.effObject.transform.SetLocalScale(1f);

            EffectModule module = this.effObject.GetComponent<EffectModule>();
            module.Play();

            // Looping systems get no finished callback, so their endAction never runs and they
            // stay out of the pool until Stop. A 2-second non-looping system is released after 3
            // seconds.
            if (module.particle.main.loop == false) {
                this.duration = module.particle.main.duration;
                module.SetFinishedCallback(this.duration * 1.5f, endAction);
            }

            return this.effObject;
        }

        /// <summary>
        /// 指定秒数後にエフェクト再生
        /// </summary>
        /// <param name="label"></param>
        /// <param name="pos"></param>
        /// <param name="rot"></param>
        /// <param name="delay"></param>
        public void PlayDelayed(EffectLabel label, Vector3 pos, float scale, Quaternion rot, float delay, UnityAction endAction = null)
        {
            if (delay <= 0f) {
                var go = this.Play(label, pos, rot, endAction);
                // The scale is applied after Play, which has just reset it to 1.
                if (go) { go.transform.SetLocalScale(scale); }
            } else {
                StartCoroutine(this.onPlayDelayed(label, pos, scale, rot, endAction, delay));
            }
        }

        private IEnumerator onPlayDelayed(EffectLabel label, Vector3 pos, float scale, Quaternion rot, UnityAction endAction = null, float delay = 0f)
        {
            var time = 0f;

            while(time < delay)
            {
                // Time is counted with Util.DeltaTime, and the loop yields at least one frame
                // before playing.
                time = time + Util.DeltaTime;
                yield return null;
            }

            var go = this.Play(label, pos, rot, endAction);
            if (go) { go.transform.SetLocalScale(scale); }
        }
        /// <summary>
        /// エフェクト停止する.
        /// </summary>
        /// <param name="go">Go.</param>
        public void Stop(GameObject go)
        {
            if (!go) {
                return;
            }

            var module = go.GetComponent<EffectModule>();


            // Objects without an EffectModule are still handed back to the pool below.
            if (null != module)
            {
                module.Stop();
            }

            SingletonBaseBehaviour<ObjectPool>.Instance.ReleaseGameObject(go);
        }
    }
}
