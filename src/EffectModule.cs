/*
 * Wraps the ParticleSystem on a pooled effect object. Play starts the cached particle system.
 * SetFinishedCallback starts a coroutine that adds up Util.DeltaTime until endTime, then invokes
 * the registered actions, clears them and releases the object to ObjectPool. Stop ends that
 * countdown early, with the same invoke, clear and release.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Events;

namespace QuavoNor
{
    public class EffectModule : BaseBehaviour
    {

        private Coroutine crFinished = null;

        public class FinishedEvent : UnityEvent { }

        private FinishedEvent onFinished = new FinishedEvent();

        public ParticleSystem particle
        {
            get
            {
                // The component is looked up once, on first access, and cached.
                if (null == this._particle) {
                    this._particle = GetComponent<ParticleSystem>();
                }

                return this._particle;
            }
            set
            {
                this._particle = value;
            }
        }

        private ParticleSystem _particle = null;


        public void Play()
        {
			if (null == this.particle) {
				return;
			}

            this.particle.Play();
        }

        public void Stop()
        {
            // If no countdown was ever started, Stop does nothing and the particles keep playing.
            if (null == this.crFinished) {
                return;
            }

            this.StopCoroutine(this.crFinished);

            this.onFinished.Invoke();
            // Clearing the listeners keeps a reused pooled instance from calling a previous play's
            // end action.
            this.onFinished.RemoveAllListeners();

            ObjectPool.Instance.ReleaseGameObject(this.gameObject);
        }


        public void SetFinishedCallback(float endTime, UnityAction action)
        {
            // Only the latest coroutine is kept; an earlier one still running is no longer
            // reachable by Stop.
            this.crFinished = this.StartCoroutine(this.onFinishedUpdate(endTime, action));
        }

        private IEnumerator onFinishedUpdate(float endTime, UnityAction action)
        {
			if (null != action) {
				this.onFinished.AddListener(action);
			}

            var time = 0f;

            while(time < endTime) {
				time += Util.DeltaTime;
                yield return null;
            }

            this.onFinished.Invoke();
            this.onFinished.RemoveAllListeners();

            ObjectPool.Instance.ReleaseGameObject(this.gameObject);
        }
    }
}
