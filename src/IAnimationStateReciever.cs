/*
 * Lets a handler receive enter, update and exit notifications from a CommonAnimationState, each
 * with the Animator, the state info and the layer index. Deriving from IEventSystemHandler lets
 * ExecuteEvents route these calls to it.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace QuavoNor
{
	/// <summary>
	/// CommonAnimationStateからのステート通知を受ける (ExecuteEvents).
	/// </summary>
	public interface IAnimationStateReciever : IEventSystemHandler
	{
		void OnRecieveStateEnter(CommonAnimationState state, Animator animator, AnimatorStateInfo stateInfo, int layerIndex);
		void OnRecieveStateUpdate(CommonAnimationState state, Animator animator, AnimatorStateInfo stateInfo, int layerIndex);
		void OnRecieveStateExit(CommonAnimationState state, Animator animator, AnimatorStateInfo stateInfo, int layerIndex);
	}
}
