/*
 * Renders a circular alpha mask by blitting texture through mat, with the current range, into rt,
 * then refreshes the Mask on this object.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(RawImage))]
[RequireComponent(typeof(Mask))]
public class FadeUI : MonoBehaviour, IFade 
{
    public float Range { get; private set; }

    [SerializeField]
    private Material mat;

    [SerializeField]
    private RenderTexture rt;

    [SerializeField]
    private Texture texture;

    public void UpdateMaskCutout(float range)
	{
        this.Range = range;
        // Rangeに応じて円状Alphaのマスクを作成,RenderTextureに格納
        this.mat.SetFloat("_Range", range);
        Graphics.Blit(this.texture, this.rt, this.mat);

        // Maskを更新
        var mask = this.GetComponent<Mask>();
        // Turning the Mask off and on again makes the UI system rebuild its masking, so the new
        // render texture contents take effect.
        mask.enabled = false;
        mask.enabled = true;
    }
}
