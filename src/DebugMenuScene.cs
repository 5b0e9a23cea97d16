using UnityEngine;
using UnityEngine.SceneManagement;

namespace QuavoNor
{
	/// <summary>
	///デバッグメニュー処理.
	/// </summary>
	public class DebugMenuScene : BaseBehaviour
	{
	}

}
