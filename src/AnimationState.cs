namespace QuavoNor
{
	/// <summary>
	/// ウィンドウ等のアニメーションステート (CommonAnimationState.state).
	/// Declared in QuavoNor so that it wins over UnityEngine.AnimationState.
	/// </summary>
	public enum AnimationState
	{
		Idle,
		In,
		Out,
	}
}
