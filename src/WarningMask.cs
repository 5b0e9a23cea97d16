/*
 * Shows a warning overlay through an Animator integer State and repeats a warning sound while the
 * overlay is on. On activates the object, sets the in state and starts a sound coroutine that
 * plays at once and then about every second. Off sets the out state and stops that coroutine.
 * activeFlag keeps repeated calls from replaying the animation.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace QuavoNor
{
    public class WarningMask : SingletonBaseBehaviour<WarningMask>
    {
        [SerializeField]
        private Animator anim;

        private const float WARNING_SE_WAIT = 1f;
        private const string ANIM_PARAM = "State";
        private const int ANIMSTATE_HIDE = 0;
        private const int ANIMSTATE_IN = 1;
        private const int ANIMSTATE_OUT = 2;

        private bool activeFlag;
        private Coroutine crUpdate;


        public void On(bool resetSE = false)
        {
            // With resetSE, the sound loop is started even when the mask is already on, as long as
            // no loop handle is held.
            if (resetSE && null == crUpdate)
            {
                crUpdate = StartCoroutine(onUpdateSound());
            }

            if (activeFlag)
            {
                return;
            }
            activeFlag = true;

            gameObject.SetActive(true);
            anim.SetInteger(ANIM_PARAM, ANIMSTATE_IN);

            if (null == crUpdate)
            {
                crUpdate = StartCoroutine(onUpdateSound());
            }
        }

        private IEnumerator onUpdateSound()
        {
            var timer = 0f;
            while (true)
            {
                if (timer <= 0f)
                {
                    Sound.Instance.PlaySE(Sound.SELabel.game_warning);
                    // Adding the wait, instead of setting it, keeps leftover frame time, so the
                    // sound stays on a one-second rhythm.
                    timer += WARNING_SE_WAIT;
                }
                timer -= Util.DeltaTime;
                yield return null;
            }
        }

        public void Off()
        {
            if (!activeFlag)
            {
                return;
            }
            activeFlag = false;

            anim.SetInteger(ANIM_PARAM, ANIMSTATE_OUT);

            if (null != crUpdate)
            {
                // The handle is cleared so the next On can start a fresh loop.
                StopCoroutine(crUpdate);
                crUpdate = null;
            }
            
        }
    }
}
