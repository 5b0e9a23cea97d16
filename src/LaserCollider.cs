using UnityEngine;
using QuavoNor;

namespace QuavoNor
{
	//****************************************
	//
	// レーザーの当たり判定クラス
	//
	//****************************************
	public class LaserCollider : BaseBehaviour
	{
		//属性
		[SerializeField] public Ball	ParentBall;
	}
}
