/*
 * Loads a shadow prefab from Resources in the background and keeps one hidden copy under this
 * object as a template. Create clones that template under any parent model. Create returns null
 * until LoadAsync has finished.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace QuavoNor {

public class ShadowManager : SingletonBaseBehaviour<ShadowManager> {
	private const string SHADOW_SPRITE_PATH = "Prefabs/GameModel_Shadow";
	private const float OFFSET_Y = 0.05f;			// 床よりわずかに上に.

	private GameObject baseObject;
	private bool loadingFlag;


	//--------------------------------------------------
	public override void OnAwake() {
		loadingFlag = false;
	}

	public void LoadAsync() {
		// A call made while a load is still running is ignored, so only one loading coroutine runs
		// at a time.
		if (IsLoading()) return;
		loadingFlag = true;
		StartCoroutine(loadAsync());
	}

	private IEnumerator loadAsync() {
		ResourceRequest loadRequest = Resources.LoadAsync(SHADOW_SPRITE_PATH);
		while (!loadRequest.isDone) {
			yield return null;
		}
		baseObject = Instantiate(loadRequest.asset, this.gameObject.transform) as GameObject;
		// The template is kept inactive so it never shows, and clones made from it start inactive
		// as well.
		baseObject.SetActive(false);
		loadingFlag = false;
	}

	public bool IsLoading() {
		return loadingFlag;
	}

	// 影の作成.
	public GameObject Create(GameObject parent) {
		if (null == baseObject) return null;

		GameObject obj = GameObject.Instantiate(baseObject, parent.transform);
		obj.transform.SetLocalPosition(0, OFFSET_Y, 0);

		return obj;
	}
}

} // QuavoNor
