/*
 * Forwards animator state enter, update and exit callbacks to the IEnemyStateReciever components
 * on a target GameObject through ExecuteEvents. SetTarget gives the same target to every
 * EnemyAnimationState on an animator; until it is called, the callbacks do nothing. Receivers can
 * read Anim to tell which state fired.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace QuavoNor
{
    public class EnemyAnimationState : StateMachineBehaviour
    {
        /// <summary>
        /// Private, and set only through SetTarget.
        /// </summary>
        GameObject Target{ get; set; }
        public EnemyAnimType Anim;

        public static void SetTarget(Animator animator, GameObject go)
        {
            if (null == animator) { return; }
            if (null == go) { return; }

            EnemyAnimationState[] states = animator.GetBehaviours<EnemyAnimationState>();
            if (states == null) { return; }

            foreach (var state in states)
            {
                state.Target = go;
            }
        }

        //ステートに入った時
        override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            base.OnStateEnter(animator, stateInfo, layerIndex);

            if (null == Target){ return; }

            // ExecuteEvents calls the handler on each component of Target that implements the
            // interface, passing null event data.
            ExecuteEvents.Execute<IEnemyStateReciever>(Target, null, (recieveTarget, y) =>
            {
                recieveTarget.OnRecieveStateEnter(this, animator, stateInfo, layerIndex);
            });
        }

        //ステートから出ていく時
        override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            base.OnStateExit(animator, stateInfo, layerIndex);

            if (null == Target) { return; }

            ExecuteEvents.Execute<IEnemyStateReciever>(Target, null, (recieveTarget, y) =>
            {
                recieveTarget.OnRecieveStateExit(this, animator, stateInfo, layerIndex);
            });
        }

        override public void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            base.OnStateUpdate(animator, stateInfo, layerIndex);

            if (null == Target) { return; }

            ExecuteEvents.Execute<IEnemyStateReciever>(Target, null, (recieveTarget, y) =>
            {
                recieveTarget.OnRecieveStateUpdate(this, animator, stateInfo, layerIndex);
            });
        }
    }
}
