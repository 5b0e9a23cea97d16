/// <summary>
/// フェード描画のインターフェース（FadeImage / FadeUI が実装し、Fade が動かす）
/// range: 0 = 画面が見えている（マスクなし）、1 = 画面を覆っている
/// </summary>
public interface IFade
{
	void UpdateMaskCutout(float range);
}
