/*
 * Masks the parts of a UI rect that fall outside the aspect ratio of the SystemConfig resolution.
 * OnStart caches the four bar RectTransforms and lays them out, and OnUpdate re-runs the layout
 * whenever the rect's width/height ratio changes. updateAspect either hides all bars, or shows a
 * left/right or top/bottom pair and shrinks screenRect to the inner area. IsInnerScreen then tests
 * screen positions against that area. The four touch flags are only set from outside, and IsTouch
 * reports whether any is on.
 */
using UnityEngine;
using UnityEngine.UI;

namespace QuavoNor
{
	/// <summary>
	/// レターボックス表示用.
	/// </summary>
	public class LetterBox : SingletonBaseBehaviour<LetterBox>
	{
		[SerializeField]
		private float		marginAspectRate;
		[SerializeField]
		private GameObject	spriteObjectLeft;
		[SerializeField]
		private GameObject	spriteObjectTop;
		[SerializeField]
		private GameObject	spriteObjectRight;
		[SerializeField]
		private GameObject	spriteObjectBottom;

		/// <summary>
		/// True only while updateAspect has placed bars; IsInnerScreen treats every point as inside
		/// when false.
		/// </summary>
		private bool		viewLetterBox;
		/// <summary>
		/// Width/height ratio last laid out; seeded from the configured resolution, so the first
		/// OnUpdate re-lays out if the real rect differs.
		/// </summary>
		private float		aspectRate;
		private RectTransform	rectTransform;
		private RectTransform	rectTransformLeft;
		private RectTransform	rectTransformTop;
		private RectTransform	rectTransformRight;
		private RectTransform	rectTransformBottom;
		/// <summary>
		/// The rect minus the bars, in the same local units as rectTransform.rect.
		/// </summary>
		private Rect		screenRect;

		private bool		isTouchLeft;
		private bool		isTouchTop;
		private bool		isTouchRight;
		private bool		isTouchBottom;

		/// <summary>
		/// 起動時コール
		/// </summary>
		public override void OnAwake()
		{
			// Disables the four Image components, not their GameObjects, so the bars stay
			// invisible until SetActive(true) is called.
			SetActive( false );
			isTouchLeft		= false;
			isTouchTop		= false;
			isTouchRight	= false;
			isTouchBottom	= false;
		}
		/// <summary>
		/// 開始時コール.
		/// </summary>
		public override void OnStart()
		{
			viewLetterBox			= false;
			aspectRate				= SingletonBaseBehaviour<SystemConfig>.Instance.Resolution.x / SingletonBaseBehaviour<SystemConfig>.Instance.Resolution.y;
			rectTransform			= GetComponent<RectTransform>();
			rectTransformLeft		= spriteObjectLeft.GetComponent<RectTransform>();
			rectTransformTop		= spriteObjectTop.GetComponent<RectTransform>();
			rectTransformRight		= spriteObjectRight.GetComponent<RectTransform>();
			rectTransformBottom		= spriteObjectBottom.GetComponent<RectTransform>();
			updateAspect();
		}
		/// <summary>
		/// アスペクト比変わったのチェック.
		/// </summary>
		/// <returns><c>true</c>, if the aspect is unchanged, <c>false</c> otherwise.</returns>
		private bool isSameAspect()
		{
			float currentAspectRate	= rectTransform.rect.width / rectTransform.rect.height;
			// Exact float comparison, so any change in the rect's ratio triggers a new layout.
			return currentAspectRate == this.aspectRate;
		}

		/// <summary>
		/// 更新時コール.
		/// </summary>
		public override void OnUpdate()
		{
			if( isSameAspect() )	return ;
			aspectRate = rectTransform.rect.width / rectTransform.rect.height;
			updateAspect();
		}
		/// <summary>
		/// 表示・非表示を設定する
		/// </summary>
		/// <param name="active">If set to <c>true</c> active.</param>
		public void SetActive( bool active )
		{
			spriteObjectLeft.GetComponent<Image>().enabled		=	active;
			spriteObjectTop.GetComponent<Image>().enabled		=	active;
			spriteObjectRight.GetComponent<Image>().enabled		=	active;
			spriteObjectBottom.GetComponent<Image>().enabled	=	active;
		}
		/// <summary>
		/// ボックスポジションの左側を設定.
		/// </summary>
		/// <param name="pos">ポジション.</param>
		private void setBoxPositionLeft( float pos )
		{
			if( null == rectTransformLeft )	return ;
			rectTransformLeft.anchoredPosition = Util.SetVectorX( rectTransformLeft.anchoredPosition, pos );
			// A position of zero means no bar on that side, so its GameObject is deactivated.
			rectTransformLeft.gameObject.SetActive( 0.0f != pos );
		}
		/// <summary>
		/// ボックスポジションの右側を設定.
		/// </summary>
		/// <param name="pos">ポジション.</param>
		private void setBoxPositionRight( float pos )
		{
			if( null == rectTransformRight )	return ;
			rectTransformRight.anchoredPosition = Util.SetVectorX( rectTransformRight.anchoredPosition, pos );
			rectTransformRight.gameObject.SetActive( 0.0f != pos );
		}
		/// <summary>
		/// ボックスポジションの上側を設定.
		/// </summary>
		/// <param name="pos">ポジション.</param>
		private void setBoxPositionTop( float pos )
		{
			if( null == rectTransformTop )	return ;
			rectTransformTop.anchoredPosition = Util.SetVectorY( rectTransformTop.anchoredPosition, pos );
			rectTransformTop.gameObject.SetActive( 0.0f != pos );
		}
		/// <summary>
		/// ボックスポジションの下側を設定.
		/// </summary>
		/// <param name="pos">ポジション.</param>
		private void setBoxPositionBottom( float pos )
		{
			if( null == rectTransformBottom )	return ;
			rectTransformBottom.anchoredPosition = Util.SetVectorY( rectTransformBottom.anchoredPosition, pos );
			rectTransformBottom.gameObject.SetActive( 0.0f != pos );
		}
		/// <summary>
		/// アスペクト指定.
		/// </summary>
		private void updateAspect()
		{
			float viewAspect	= SingletonBaseBehaviour<SystemConfig>.Instance.Resolution.y / SingletonBaseBehaviour<SystemConfig>.Instance.Resolution.x;
			float realAspect	= rectTransform.rect.height / rectTransform.rect.width;
			screenRect 			= rectTransform.rect;
			// Compares height/width ratios; within marginAspectRate the rect counts as matching
			// and all bars are hidden.
			if( Mathf.Abs( viewAspect - realAspect ) < marginAspectRate ){
				viewLetterBox		= false;
				setBoxPositionLeft( 0.0f );
				setBoxPositionRight( 0.0f );
				setBoxPositionTop( 0.0f );
				setBoxPositionBottom( 0.0f );
				isTouchLeft			= false;
				isTouchTop			= false;
				isTouchRight		= false;
				isTouchBottom		= false;
			}
			else{
				viewLetterBox	= true;
				// A taller config ratio means the rect is wider, so the bars go left and right.
				// Example: Resolution 1080x1920 and rect 1440x1920 give 1.778 vs 1.333,
				// outsizeRate 1.333 and posX (1440-1080)/2 = 180.
				if( viewAspect > realAspect ){
					float outsizeRate			= viewAspect / realAspect;
					float posX					= ( SingletonBaseBehaviour<SystemConfig>.Instance.Resolution.x * outsizeRate - SingletonBaseBehaviour<SystemConfig>.Instance.Resolution.x ) / 2.0f;
					setBoxPositionLeft( posX );
					setBoxPositionRight( -posX );
					setBoxPositionTop( 0.0f );
					setBoxPositionBottom( 0.0f );
					screenRect.xMin += posX;
					screenRect.xMax -= posX;
				}
				else{
					// The rect is taller, so the bars go top and bottom. Example: Resolution
					// 1080x1920 and rect 1080x2340 give realAspect 2.167, outsizeRate 1.21875 and
					// posY (2340-1920)/2 = 210. Top sits at -210, bottom at 210, and screenRect
					// loses 210 at each end.
					float outsizeRate			= realAspect / viewAspect;
					float posY					= ( SingletonBaseBehaviour<SystemConfig>.Instance.Resolution.y * outsizeRate - SingletonBaseBehaviour<SystemConfig>.Instance.Resolution.y ) / 2.0f;
					setBoxPositionTop( -posY );
					setBoxPositionBottom( posY );
					setBoxPositionLeft( 0.0f );
					setBoxPositionRight( 0.0f );
					screenRect.yMin += posY;
					screenRect.yMax -= posY;
				}
			}
		}
		/// <summary>
		/// 指定されたポジションが画面の内側かチェック。
		/// </summary>
		/// <returns><c>true</c>, if inner screen was ised, <c>false</c> otherwise.</returns>
		/// <param name="pos">Position.</param>
		public bool IsInnerScreen( Vector2 pos )
		{
			if( !viewLetterBox )	return true;
			Vector2 convertPointVector	= pos;
			// Moves the pixel position so the screen centre is the origin, then scales it to rect
			// units and flips y. Example with a 1080x2340 screen and rect and a centred pivot:
			// pixel (540, 100) becomes (0, 1070), which lies outside a screenRect whose y range
			// was cut to -960..960.
			convertPointVector.x		-= Screen.width	* 0.5f;
			convertPointVector.y		-= Screen.height* 0.5f;
			convertPointVector.x		*= rectTransform.rect.width  / Screen.width;
			convertPointVector.y		*= -rectTransform.rect.height/ Screen.height;
			// 右上が基準値なので、マイナスの値がかかってくる
			if( screenRect.Contains( convertPointVector, true ) )	return true;
			return false;
		}
		public bool IsLetterBoxEnable()
		{
			return viewLetterBox;
		}
		public void SetTouchFlagLeft( bool touch )
		{
			isTouchLeft = touch;
		}
		public void SetTouchFlagTop( bool touch )
		{
			isTouchTop = touch;
		}
		public void SetTouchFlagRight( bool touch )
		{
			isTouchRight = touch;
		}
		public void SetTouchFlagBottom( bool touch )
		{
			isTouchBottom = touch;
		}
		/// <summary>
		/// フレーム外をタッチしているかどうかを取得する.
		/// </summary>
		/// <returns><c>true</c>, if touch was ised, <c>false</c> otherwise.</returns>
		public bool IsTouch()
		{
			// Any one flag set makes this true; flags stay set until their setter or updateAspect
			// clears them.
			return isTouchLeft || isTouchTop || isTouchRight || isTouchBottom;
		}
	}
}
