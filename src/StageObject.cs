/*
 * Controls the stage's visible walls, floor and back piece, and the collider objects that bound
 * the play area. StartContinue switches to a phase that slides the visible pieces along Z over a
 * set time, and each continue adds the same distance on top of the previous target. IsInnerStage
 * and GetStageWidth read the collider objects' local positions and box sizes, not the moved
 * pieces. Setup, ClearPaint and StopClear pass through to an optional floor cleaner and do nothing
 * when none is assigned.
 */
using UnityEngine;

namespace QuavoNor {
/*****************************************************************************
	ステージギミック
*****************************************************************************/
public class StageObject : BasePhaseBehaviour {
	private const int PHASE_NONE = 0;
	private const int PHASE_CONTINUE = 1;		// コンティニュー直後.

	[SerializeField] private GameObject WallObjectL;
	[SerializeField] private GameObject WallObjectR;
	[SerializeField] private GameObject FloorObject;
	[SerializeField] private GameObject BackObject;

	[SerializeField] private GameObject WallCollisionLeft;
	[SerializeField] private GameObject WallCollisionRight;
	[SerializeField] private GameObject WallCollisionBack;
	[SerializeField] private GameObject WallCollisionFront;

	[SerializeField] private FloorCleaner floorCleaner;

	protected static StageObject instance;
	public static StageObject Instance {
		get {
			if(instance == null) {
				// Found on first access. OnDestroy clears it, so a later stage object is found
				// again.
				instance = (StageObject)FindObjectOfType(typeof(StageObject));
			}
			return instance;
		}
	}


	float startPosZ;
	float targetPosZ;
	BoxCollider colLeft;
	BoxCollider colRight;
	BoxCollider colBack;


	//--------------------------------------------------
	override public void OnAwake() {
		// コンティニュー時の後退処理の移動用.
		startPosZ = 0;
		targetPosZ = 0;

		colLeft = WallCollisionLeft.GetComponent<BoxCollider>();
		colRight = WallCollisionRight.GetComponent<BoxCollider>();
		colBack = WallCollisionBack.GetComponent<BoxCollider>();

		ChangePhase(PHASE_NONE);

	}


	override public void OnDestroy() {
		instance = null;
	}


	override public void OnUpdate() {
		switch(GetCurrentPhase()) {
			case PHASE_CONTINUE:	phaseContinue();	break;
		}
	}


	// コンティニュー時の後退.
	private void phaseContinue() {
		if(PhaseOnceCall()) {
			startPosZ = targetPosZ;
			// Targets accumulate across continues: with EnemyContinueBack at 2, the first continue
			// moves from 0 to 2 and the second from 2 to 4.
			targetPosZ = targetPosZ + GameParam.Entity.EnemyContinueBack;
		}

		// Elapsed phase time over the configured duration: 0.25 s into a 0.5 s back-off gives 0.5,
		// which places the pieces halfway.
		float rate = GetPhaseTimer() / GameParam.Entity.EnemyContinueBackTime;
		// Lerpの結果が終点を超えないように.
		float posZ = Mathf.Lerp(startPosZ, targetPosZ, rate);
		if( rate >= 1.0f ) {
			posZ = targetPosZ;
		}

		setStagePosition(posZ);

		if(rate < 1.0f) return;

		// 終了したら次へ.
		// 中途半端な値取得防止.
		startPosZ = posZ;
		// Both ends are pinned to the final position so the next continue starts exactly where
		// this one stopped.
		targetPosZ = posZ;
		ChangePhase(PHASE_NONE);
	}


	// ステージ位置設定.
	// 演出中以外は触るな.
	private void setStagePosition(float posZ) {
		WallObjectL.transform.SetLocalPositionZ(posZ);
		WallObjectR.transform.SetLocalPositionZ(posZ);
		FloorObject.transform.SetLocalPositionZ(posZ);
		BackObject.transform.SetLocalPositionZ(posZ);
	}


	// コンティニュー後の後退演出.
	public void StartContinue() {
		ChangePhase(PHASE_CONTINUE);
	}



	/**
		ステージ内判定.
	*/
	public bool IsInnerStage(Vector3 pos, float radius) {
		// 末端が後ろか.
		if(WallCollisionBack.transform.localPosition.z + colBack.size.z * 0.5f < (pos.z - radius)) {
			// The test fails when the whole circle around pos lies beyond the back box's outer
			// edge in +Z.
			return false;
		}

		// 左右端.
		if(pos.x + radius < (WallCollisionLeft.transform.localPosition.x - colLeft.size.x * 0.5f)) {
			return false;
		}
		if((WallCollisionRight.transform.localPosition.x + colRight.size.x * 0.5f) < pos.x - radius) {
			return false;
		}

		// 終点を超えているか.
		if(pos.z + radius < WallCollisionFront.transform.localPosition.z) {
			// The front check uses the collider's position alone, without its box size.
			return false;
		}

		return true;
	}


	/**
		ステージの実幅.
	*/
	public float GetStageWidth() {
		float left = WallCollisionLeft.transform.localPosition.x + colLeft.size.x * 0.5f;
		float right = WallCollisionRight.transform.localPosition.x - colRight.size.x * 0.5f;
		// The width is measured between the inner faces of the two side boxes. With the left box
		// at -5, the right box at 5 and both 1 wide, this gives 4.5 - (-4.5) = 9.
		return right - left;
	}


	// セットアップ.
	public void Setup() {
		if(null == floorCleaner) return;
		// The cleaner object is shown only when blood painting is enabled globally.
		floorCleaner.gameObject.SetActive(GlobalData.BloodPaintEnable);
	}


	// 血の掃除開始.
	public void ClearPaint() {
		if(null == floorCleaner) return;

		floorCleaner.ClearStart();
	}


	// 血の掃除停止.
	public void StopClear() {
		if(null == floorCleaner) return;

		floorCleaner.StopClear();
	}

}

} // QuavoNor
