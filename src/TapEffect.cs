/*
 * Plays a pooled particle effect at each new touch. At start it fills a fixed ring of maxCount
 * inactive particle instances, and OnUpdate moves the next one in the ring to the touch point and
 * restarts it. Nothing plays until IsActive is set to true elsewhere, and touches that land on an
 * enabled letterbox are ignored.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace QuavoNor
{

    public class TapEffect : SingletonBaseBehaviour<TapEffect>
    {
        [SerializeField] private GameObject effectObject;
        [SerializeField] private int maxCount;
        [SerializeField] private Camera targetCamera;

        private GameObject effAsset;
        private bool isLoading;
        private List<ParticleSystem> effects = new List<ParticleSystem>();
        /// <summary>
        /// Index into effects of the instance played most recently.
        /// </summary>
        private int cursor;
        public bool IsActive { get; set; }

        public override void OnAwake()
        {
        }

        public override void OnStart()
        {
            LoadAsync();
            IsActive = false;
        }

        /// <summary>
        /// True only when a LetterBox exists, is enabled and currently reports a touch.
        /// </summary>
        private bool isTouchLetterBox()
        {
            if (null == LetterBox.Instance)
            {
                return false;
            }

            if (false == LetterBox.Instance.IsLetterBoxEnable())
            {
                return false;
            }

            if (false == LetterBox.Instance.IsTouch())
            {
                return false;
            }

            return true;
        }

        public override void OnUpdate()
        {
            if (false == this.IsActive)
            {
                return;
            }

            // Stays idle until loadAsync has filled the ring, or forever if maxCount is zero.
            if (effects.Count <= 0)
            {
                return;
            }


            if (TouchPanel.Instance == null)
            {
                return;
            }

            if (true == isTouchLetterBox())
            {
                return;
            }

            // Reacts only to the frame in which touch 0 begins, not to held or moving touches.
            if (TouchPanel.TouchState.Began != TouchPanel.Instance.GetTouchState(0))
            {
                return;
            }

            Ray clickRay = targetCamera.ScreenPointToRay(Input.mousePosition);
            // GetPoint(0) is the ray origin; converting to Vector2 drops its z.
            Vector2 clickPos =  clickRay.GetPoint(0.0f);
            // The cursor advances before use, so the first tap plays index 1. With maxCount 3 the
            // sequence is 1, 2, 0, 1, and so on.
            this.cursor++;


            if (effects.Count <= this.cursor)
            {
                this.cursor = 0;
            }

            effects[this.cursor].transform.localPosition = clickPos;
            effects[this.cursor].gameObject.SetActive(false); // 一度閉じる必要がある
            // Re-enabling restarts the particle and fires TapEffectModule.OnEnable again.
            effects[this.cursor].gameObject.SetActive(true);
        }

        /// <summary>
        /// The isLoading and Count guards keep repeat calls from starting a second fill while one
        /// runs or after one finished.
        /// </summary>
        public void LoadAsync()
        {
            if (this.isLoading)
            {
                return;
            }

            if (0 < this.effects.Count)
            {
                return;
            }

            StartCoroutine(loadAsync());
        }

        private IEnumerator loadAsync()
        {
            this.isLoading = true;
            yield return null;

            for (int i = 0; maxCount > i; i++)
            {
                // Instantiates under this object without keeping world position, so the
                // localPosition set in OnUpdate is relative to it.
                GameObject obj = GameObject.Instantiate(this.effectObject, this.transform, false);
                ParticleSystem effect = obj.GetComponent<ParticleSystem>();
                this.effects.Add(effect);
                // The module is added while the object is inactive, so its OnEnable first runs on
                // the first tap.
                obj.SetActive(false);
                obj.AddComponent<TapEffectModule>();
            }

            this.isLoading = false;
        }
    }
}
