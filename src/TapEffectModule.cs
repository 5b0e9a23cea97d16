/*
 * Returns a tap effect to the idle pool once its particles finish, by deactivating its own
 * GameObject.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace QuavoNor
{
    public class TapEffectModule : BaseBehaviour
    {
        protected override void OnEnable()
        {
            StartCoroutine(particleWorking());
        }

        /// <summary>
        /// Each enable starts a fresh wait; deactivating the GameObject stops the previous
        /// coroutine, so a restarted effect is not cut short by an old one.
        /// </summary>
        private IEnumerator particleWorking()
        {
            var particle = this.GetComponent<ParticleSystem>();
            yield return new WaitWhile(() => { return particle.IsAlive(); });
            this.gameObject.SetActive(false);
        }
    }
}
