/*
 * Sets up the attached CanvasScaler on start to scale UI from SystemConfig's resolution in Expand
 * mode, so the whole reference area stays visible at any screen ratio.
 */
using UnityEngine;
using UnityEngine.UI;


namespace QuavoNor
{
	public class CanvasSetting : BaseBehaviour {

		[SerializeField]
		public CanvasScaler canvasScaler;

		public override void OnStart()
		{
			this.canvasScaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
			this.canvasScaler.referenceResolution = SystemConfig.Instance.Resolution;
			this.canvasScaler.screenMatchMode = CanvasScaler.ScreenMatchMode.Expand;
			this.canvasScaler.referencePixelsPerUnit = 100.0f;
		}
	}
}
