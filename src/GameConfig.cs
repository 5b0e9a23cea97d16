/*
 * Holds the static GridSize value, 1 unit by default, on an otherwise empty singleton behaviour.
 */
using UnityEngine;

namespace QuavoNor
{
	public class GameConfig : SingletonBaseBehaviour<GameConfig>
	{
		public static float GridSize = 1.0f;

		public override void OnAwake()
		{
		}

    public override void OnStart()
		{
		}

    public override void OnUpdate()
		{
		}
	}
}
