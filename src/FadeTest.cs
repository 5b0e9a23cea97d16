/*
 * Test harness that fades in, swaps the image colour while covered, then fades back out. The
 * CanvasGroup stops blocking raycasts until the fade-out callback restores it.
 */
using UnityEngine;
using UnityEngine.UI;

public class FadeTest : MonoBehaviour 
{
	[SerializeField]
	private Image image;

	[SerializeField]
	private CanvasGroup group;

	[SerializeField]
	private Fade fade;

	[SerializeField]
	private Color color1 = Color.white;

	[SerializeField]
	private Color color2 = Color.white;

	private bool isMainColor;

	public void Fadeout()
	{
		this.group.blocksRaycasts = false;

		this.fade.FadeIn(1, delegate {
			this.image.color = this.isMainColor ? this.color1 : this.color2;
			// Flipping the flag makes successive calls alternate between color1 and color2.
			this.isMainColor = !this.isMainColor;

			this.fade.FadeOut(1, delegate {
				this.group.blocksRaycasts = true;
			});
		});
	}
}
