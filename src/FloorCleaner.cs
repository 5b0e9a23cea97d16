/*
 * Fades the InkPainter paint on a floor by lerping each default and painted texture pair every
 * fixed step. Init runs once the canvas has built its paintable textures, and it stores the pairs
 * for the main, normal and height textures. OnFixedUpdate uses one of three modes. A reset ramps
 * the value linearly to 1 over resetTime, and it takes precedence. Cleaning ramps the value
 * quadratically up to clearPaintParam over clearTime, skipping frames. Otherwise defaultPaintParam
 * is applied every step. Nothing runs while BloodPaintEnable is false.
 */
using UnityEngine;

namespace QuavoNor
{
	[RequireComponent(typeof(Es.InkPainter.InkCanvas))]
	public class FloorCleaner : BaseBehaviour
	{
		//変更対象となるマテリアル
		private Material material;
		//画像を書き換えるやつ
		Es.InkPainter.InkCanvas canvas;

		Texture defaultMainTexture;
		RenderTexture paintMainTexture;
		Texture defaultNormalMap;
		RenderTexture paintNormalMap;
		Texture defaultHeightMap;
		RenderTexture paintHeightMap;


		bool isCleaning;
		int skipCount;
		float timer;
		bool isReset;
		float resetTimer;

		[SerializeField] private float defaultPaintParam = 0.03f;
		[SerializeField] private float clearPaintParam = 0.1f;
		[SerializeField] private float clearTime = 1f;
		[SerializeField] private int clearSkip = 1;
		[SerializeField] private float resetTime = 0.5f;

		public override void OnAwake ()
		{
			canvas = GetComponent<Es.InkPainter.InkCanvas>();
			//描画出来るテクスチャ作成完了時に呼びだされるシグナル
			canvas.OnInitializedAfter += Init;
			isCleaning = false;
			skipCount = 0;

			//マテリアル取得
			material = GetComponent<MeshRenderer>().sharedMaterial;

			//uvを左半分にする
			Mesh mesh = GetComponent<MeshFilter>().mesh;
			Vector2[] uv = mesh.uv;
			for( int i = 0; i < uv.Length; i++ )
			{
				// Halving u makes the mesh sample only the left half of its textures.
				uv[i].x *= 0.5f;
			}
			mesh.uv = uv;
		}
		public override void OnStart ()
		{

		}
		public override void OnUpdate ()
		{

		}

		//テクスチャの準備が出来たら実行
		private void Init( Es.InkPainter.InkCanvas canvas )
		{
			if ( false == GlobalData.BloodPaintEnable ) return;
			// Textures are looked up by the shared material's name. When painting is disabled
			// these stay null, and lerpPaint then skips every pair.
			defaultMainTexture = canvas.GetMainTexture( material.name );
			paintMainTexture = canvas.GetPaintMainTexture( material.name );
			defaultNormalMap = canvas.GetNormalTexture( material.name );
			paintNormalMap = canvas.GetPaintNormalTexture( material.name );
			defaultHeightMap = canvas.GetHeightTexture( material.name );
			paintHeightMap = canvas.GetPaintHeightTexture( material.name );
		}
		bool hasMainTexture()
		{
			return defaultMainTexture != null && paintMainTexture != null;
		}
		bool hasNormalMap()
		{
			return defaultNormalMap != null && paintNormalMap != null;
		}
		bool hasHeightMap()
		{
			return defaultHeightMap != null && paintHeightMap != null;
		}

		void lerpPaint( float value )
		{
			// A value of zero skips all work.
			if ( 0 == value ) return;

			if ( true == hasMainTexture() )
			{
				Es.InkPainter.Effective.TextureMorphing.Lerp( defaultMainTexture, paintMainTexture, value );
			}
			if ( true == hasNormalMap() )
			{
				Es.InkPainter.Effective.TextureMorphing.Lerp( defaultNormalMap, paintNormalMap, value );
			}
			if ( true == hasHeightMap() )
			{
				Es.InkPainter.Effective.TextureMorphing.Lerp( defaultHeightMap, paintHeightMap, value );
			}
		}

		public override void OnFixedUpdate ()
		{
			if ( false == GlobalData.BloodPaintEnable ) return;

			if ( isReset )
			{
				resetTimer -= Util.DeltaTime;
				// For example, with resetTime 0.5 and 0.25 seconds left, the value is 0.5. The
				// final step clamps it to 1.
				float value = 1f - resetTimer / resetTime;
				if ( resetTimer <= 0f )
				{
					isReset = false;
					resetTimer = 0;
					value = 1f;
				}

				lerpPaint( value );
				return;
			}

			if ( isCleaning )
			{
				timer -= Util.DeltaTime;
				if ( timer <= 0f )
				{
					timer = 0f;
					isCleaning = false;
				}

				float elapsed = clearTime - timer;
				// With clearTime 1 and 0.5 seconds left: 0.5 squared is 0.25, times a
				// clearPaintParam of 0.1 gives 0.025.
				float value = (elapsed / clearTime);
				value *= value;	// 指数関数的に2乗でパラメータを求める
				value *= clearPaintParam;
				// スキップ中は負荷を下げるために一定フレーム毎にしか更新しない
				// ただしtimerが0の場合は必ず更新する
				if ( 0 > skipCount || 0f >= timer )
				{
					skipCount = clearSkip;

					lerpPaint ( value );
				}
				skipCount--;
				return;
			}

			// Outside reset and cleaning, the small default value is applied on every step.
			lerpPaint ( defaultPaintParam );
		}

		public void ClearStart()
		{
			isCleaning = true;
			skipCount = 0;
			// Restarts the cleaning ramp from zero, even if one is already running.
			timer = clearTime;
		}
		public void StopClear()
		{
			isCleaning = false;
			// Returns to the default mode on the next step, unless a reset is active.
			timer = 0f;
		}

		public void Reset()
		{
			isReset = true;
			resetTimer = resetTime;
		}
	}
}
