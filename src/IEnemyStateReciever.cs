/*
 * Lets a handler receive enter, update and exit notifications from an EnemyAnimationState, with
 * the Animator, state info and layer index. Deriving from IEventSystemHandler lets ExecuteEvents
 * deliver them.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace QuavoNor
{
	/// <summary>
	/// EnemyAnimationStateからのステート通知を受ける (ExecuteEvents).
	/// </summary>
	public interface IEnemyStateReciever : IEventSystemHandler
	{
		void OnRecieveStateEnter(EnemyAnimationState state, Animator animator, AnimatorStateInfo stateInfo, int layerIndex);
		void OnRecieveStateUpdate(EnemyAnimationState state, Animator animator, AnimatorStateInfo stateInfo, int layerIndex);
		void OnRecieveStateExit(EnemyAnimationState state, Animator animator, AnimatorStateInfo stateInfo, int layerIndex);
	}
}
