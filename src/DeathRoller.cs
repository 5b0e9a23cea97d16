/*
 * Plays a roller sweep: the object appears, moves along local Z while spinning as if rolling, and
 * the camera shakes. Meanwhile the BGM is lowered, and at the end the object is hidden and reset
 * and the volume restored. actionFlag blocks overlapping runs and is exposed through IsAction.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

namespace QuavoNor
{
    /// <summary>
    /// スタッフロール
    /// </summary>
    public class DeathRoller : SingletonBaseBehaviour<DeathRoller>
    {

        [SerializeField] GameObject rollerObject;
        [SerializeField] float moveTime;
        [SerializeField] float moveTargetZ;

        static float BGM_VOLUME = 0.6f;

        bool actionFlag;        // はっぱフラグ

        Vector3 startPos;       // デフォルトポジション
        Vector3 moveRotate;     // 回転角度

        public override void OnAwake()
        {
            rollerObject.SetActive(false);

            actionFlag = false;

            startPos = rollerObject.transform.localPosition;

            // The rotation makes the object roll without sliding. The collider's Z size is treated
            // as the diameter, so the distance divided by π times that size gives the number of
            // turns; size 2 over a distance of 6.28 gives 1 turn, or 360 degrees.
            float size = rollerObject.GetComponent<BoxCollider>().size.z;
            float shift = Mathf.PI * size;
            float t = (moveTargetZ - startPos.z) / shift;
            moveRotate.Set(360f * t, 0f, 0f);
        }

        /// <summary>
        /// 開始アクション
        /// </summary>
        public void Action() {
            // A second call during a run is ignored.
            if (actionFlag) { return; }
            StartCoroutine(onActionUpdate());
        }
        IEnumerator onActionUpdate()
        {
            actionFlag = true;

            // 位置を初期化
            rollerObject.transform.localPosition = startPos;
            rollerObject.transform.SetLocalEulerAngles(0, 0, 0);

            // ロールアクションを開始
            rollerObject.SetActive(true);

            // ロール移動開始
            bool moveComplete = false;
            Camera camera = GameCamera.Instance.gameCamera;

            // SE再生開始
            Sound.Instance.PlaySE(Sound.SELabel.game_death_roller);

            // BGM音量変更
            float prevBgmVolume = Sound.Instance.Param.BGMVolume;
            // BGM fades to 0.6 over one second; at the end the fade is stopped if still running
            // and the volume jumps back to the saved one.
            Tweener fade = DOTween.To(()=> Sound.Instance.Param.BGMVolume , x=>Sound.Instance.Param.BGMVolume = x , BGM_VOLUME, 1f);
            
            Sequence seq = DOTween.Sequence();
            seq.Append(rollerObject.transform.DOLocalMoveZ(moveTargetZ, moveTime));
            // FastBeyond360 lets the angle go past 360 degrees, so several full turns are kept.
            seq.Join(rollerObject.transform.DOLocalRotate(moveRotate, moveTime, RotateMode.FastBeyond360));
            // The shake lasts as long as the move and runs alongside it.
            seq.Join(camera.transform.DOShakePosition(moveTime, 0.2f, 40, 90f, false, true));
            seq.AppendCallback(()=>{ moveComplete = true; });

            // 移動完了待機
            while (!moveComplete)
            {
                yield return null;
            }

            // ロールアクションを非表示にする
            rollerObject.SetActive(false);

            // 位置を初期化
            rollerObject.transform.localPosition = startPos;
            rollerObject.transform.SetLocalEulerAngles(0, 0, 0);

            // BGM音量を戻す
            fade.Kill();
            // The volume goes straight back to the value saved before the fade.
            Sound.Instance.Param.BGMVolume = prevBgmVolume;

            actionFlag = false;
        }

        /// <summary>
        /// デストロ発動中かチェック
        /// </summary>
        public bool IsAction()
        {
            return actionFlag;
        }
    }
}
