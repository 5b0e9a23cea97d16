/*
 * UI Graphic implementing IFade that feeds a cutout range to its material's shader. The range is
 * stored, inverted into _Range, and the graphic is disabled at exactly 0 so it stops drawing.
 */
using UnityEngine;
using UnityEngine.UI;

public class FadeImage : Graphic, IFade 
{
    public float Range { get; private set; }

    [SerializeField]
    private Texture maskTexture;

    public void UpdateMaskCutout(float range)
	{
		this.Range = range;
		this.enabled = true;

        // The shader gets the inverse: a range of 0.25 becomes _Range 0.75.
        this.material.SetFloat("_Range", 1f - range);

		if (range == 0) {
			this.enabled = false;
		}
    }

    public void UpdateMaskTexture(Texture texture)
	{
        this.material.SetTexture("_MaskTex", texture);
        // Copies the Graphic's color into the material alongside the mask.
        this.material.SetColor("_Color", this.color);
    }
}
