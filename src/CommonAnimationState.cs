/*
 * Relays animator state callbacks to a GameObject. SetTarget stores one target in every
 * CommonAnimationState behaviour the given Animator reports. After that, each state enter, update
 * and exit is sent through ExecuteEvents to the IAnimationStateReciever components on that object,
 * passing this behaviour, the animator, the state info and the layer. Until SetTarget runs with a
 * non-null animator and object, Target stays null and every callback is dropped.
 */
using UnityEngine;
using UnityEngine.EventSystems;
/// <summary>
/// アニメーション再生コールバック
/// </summary>
namespace QuavoNor
{
	public class CommonAnimationState : StateMachineBehaviour
	{
		public AnimationState	state;
		private GameObject	_target = null;
		private GameObject	Target
		{
			get{ return _target; }
			set{ _target = value; }
		}
		/// <summary>
		/// ターゲットを設定.
		/// </summary>
		/// <param name="animator">Animator.</param>
		/// <param name="go">Go.</param>
		public static void SetTarget( Animator animator, GameObject go )
		{
			if( null == animator )	return;
			if( null == go )		return;
			// Covers every behaviour of this type on the animator, so all of them share one
			// target; calling again replaces it.
			CommonAnimationState[] animStates = animator.GetBehaviours<CommonAnimationState>();
			if( null == animStates )	return;
			foreach( CommonAnimationState animState in animStates ){
				animState.Target = go;
			}
		}
		public override void OnStateEnter( Animator animator, AnimatorStateInfo stateInfo, int layerIndex )
		{
			base.OnStateEnter( animator, stateInfo, layerIndex );
			if( null == Target )	return;
			ExecuteEvents.Execute<IAnimationStateReciever>(
				target		: Target,
				eventData	: null,
				functor		: (recieveTarget, y)=>recieveTarget.OnRecieveStateEnter( this, animator, stateInfo, layerIndex )
			);
		}
		public override void OnStateExit( Animator animator, AnimatorStateInfo stateInfo, int layerIndex )
		{
			base.OnStateExit( animator, stateInfo, layerIndex );
			if( null == Target )	return;
			ExecuteEvents.Execute<IAnimationStateReciever>(
				target		: Target,
				eventData	: null,
				functor		: (recieveTarget, y)=>recieveTarget.OnRecieveStateExit( this, animator, stateInfo, layerIndex )
			);
		}
		/// <summary>
		/// Runs on each frame the state is active, so the receiver's update handler is called just
		/// as often.
		/// </summary>
		public override void OnStateUpdate( Animator animator, AnimatorStateInfo stateInfo, int layerIndex )
		{
			base.OnStateUpdate( animator, stateInfo, layerIndex );
			if( null == Target )	return;
			ExecuteEvents.Execute<IAnimationStateReciever>(
				target		: Target,
				eventData	: null,
				functor		: (recieveTarget, y)=>recieveTarget.OnRecieveStateUpdate( this, animator, stateInfo, layerIndex )
			);
		}
	}
}
