/*
 * Loads, shows and removes on-screen telop prefabs, one at a time, tracking each through a small
 * state machine. LoadAsync instantiates a prefab from Resources in a coroutine and leaves it
 * inactive; Open shows it, and Animator state callbacks from CommonAnimationState move
 * currentState through Open, Wait, Close and End. OnUpdate then destroys an auto-delete telop or
 * hides and resets a reusable one, freeing the slot for the next Open. Per-telop arrays are
 * indexed by the Type value, so each telopList entry must sit at the index equal to its Type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace QuavoNor
{
    /// <summary>
    /// テロップを管理するマネージャー.
    /// </summary>
    public class TelopManager : SingletonBaseBehaviour<TelopManager>, IAnimationStateReciever
    {
        /// <summary>
        /// テロップの種類を指定.
        /// </summary>
        public enum Type
        {
            Undef = -1,
            TurnStart = 0,
            GameOver,
            GameEnd,
        }

        /// <summary>
        /// テロップの状態.
        /// </summary>
        public enum State
        {
            None,		//何にも設定されていない
            Open,		//オープン中
            Wait,		//放置状態
            Close,		//閉じてる途中
            End			//アニメ終了
        }

        /// <summary>
        /// A telop whose Animator has this parameter is treated as a waiting telop: it holds after
        /// its entrance until Close. The ANIMSTATE values are what gets written to it.
        /// </summary>
        private static readonly string AnimParamaterName = "State";

        private const int ANIMSTATE_HIDE = 0;
        private const int ANIMSTATE_IN = 1;
        private const int ANIMSTATE_OUT = 2;

        [Serializable]
        private class TelopData
        {
            public Type TelopType = Type.Undef;
            public string TelopPath = null;
            public string TelopPathJP = null;
            public string TelopPathUS = null;
            public bool AutoDelete = false;
        }

        [SerializeField]
        private List<TelopData> telopList = new List<TelopData>();

        private Type currentType = Type.Undef;
        /// <summary>
        /// Parallel arrays with one slot per telopList entry, sized in OnAwake.
        /// </summary>
        private bool[] loading = null;
        private bool[] isWaitTelop = null;
        private bool[] isAutoDelete = null;
        private TelopModuleBase[] telopModule = null;
        private State currentState = State.None;
        private GameObject[] telopObjects = null;
        private bool autoDelete = false;

        public override void OnAwake()
        {
            this.telopObjects = new GameObject[this.telopList.Count];
            this.isWaitTelop = new bool[this.telopList.Count];
            this.loading = new bool[this.telopList.Count];
            this.isAutoDelete = new bool[this.telopList.Count];
            this.telopModule = new TelopModuleBase[this.telopList.Count];

            this.currentType = Type.Undef;
        }

        public override void OnStart()
        {
        }

        public override void OnUpdate()
        {
            // Nothing happens until a callback marks the current telop as finished.
            if (this.currentState != State.End)
            {
                return;
            }

            if (this.isAutoDelete[(int)this.currentType])
            {
                //演出終わったテロップを削除する.
                this.deleteTelop();
            }
            else
            {
                // The parameter is put back to ANIMSTATE_HIDE before deactivating, so the next
                // Open changes it from 0 to 1.
                if (this.isWaitTelop[(int)this.currentType])
                {
                    Animator anim = this.telopObjects[(int)this.currentType].GetComponent<Animator>();
                    anim.SetInteger(TelopManager.AnimParamaterName, ANIMSTATE_HIDE);
                }

                //演出終わったテロップを非表示状態にする.
                this.telopObjects[(int)this.currentType].SetActive(false);
                this.currentState = State.None;
                this.currentType = Type.Undef;
            }
        }

        /// <summary>
        /// テロップのロードを開始します.
        /// </summary>
        /// <param name="telop">読み込むテロップ</param>
		public void LoadAsync(Type telop, GameObject parent)
        {
            // Any telop currently showing is destroyed first.
            this.deleteTelop();

            int index = this.telopList.FindIndex(s => s.TelopType == telop);
            TelopData data = this.telopList[index];

            // loading is raised here, before the coroutine runs, so IsLoading reports true from
            // this call on.
            this.loading[index] = true;

            this.isAutoDelete[index] = data.AutoDelete;

            base.StartCoroutine(this.loadAsync(data, parent));
        }

        /// <summary>
        /// ロード.
        /// </summary>
        /// <param name="telop">読み込むテロップ</param>
        /// 
        private IEnumerator loadAsync(TelopData telop, GameObject parent)
        {
            string path = telop.TelopPath;
            // The default path is replaced by the Japanese or English one only when that path is
            // set and matches LanguageManager's language; any other language keeps TelopPath.
            if (!string.IsNullOrEmpty(telop.TelopPathJP) && SingletonBaseBehaviour<LanguageManager>.Instance.Language == SystemLanguage.Japanese)
            {
                path = telop.TelopPathJP;
            }
            if (!string.IsNullOrEmpty(telop.TelopPathUS) && SingletonBaseBehaviour<LanguageManager>.Instance.Language == SystemLanguage.English)
            {
                path = telop.TelopPathUS;
            }

            //Prefabの非同期ロード
            ResourceRequest loadRequest = Resources.LoadAsync(path);
            // Polled once per frame until Resources finishes.
            while (!loadRequest.isDone)
            {
                yield return null;
            }

            int telopIndex = (int)telop.TelopType;

            //生成
            this.telopObjects[telopIndex] = Instantiate(loadRequest.asset, parent.transform) as GameObject;
            this.telopObjects[telopIndex].transform.localPosition = Vector3.zero;

            Animator telopAnimator = this.telopObjects[telopIndex].GetComponent<Animator>();
            this.telopModule[telopIndex] = this.telopObjects[telopIndex].GetComponent<TelopModuleBase>();
            // Scans the Animator parameters; finding one named State marks this telop as waiting.
            for (int i = 0; i < telopAnimator.parameterCount; i++)
            {
                AnimatorControllerParameter param = telopAnimator.GetParameter(i);
                if (AnimParamaterName == param.name)
                {
                    this.isWaitTelop[telopIndex] = true;
                    break;
                }
            }

            // The object stays hidden until Open activates it.
            this.telopObjects[telopIndex].SetActive(false);
            this.loading[telopIndex] = false;
        }

        /// <summary>
        /// テロップのロード状態を確認します.
        /// </summary>
        /// <returns>true：ロード中</returns>
		public bool IsLoading()
        {
            // True while any load started by LoadAsync has not finished; an all-false or empty
            // array gives false.
            foreach (bool isLoading in this.loading)
            {
                if (isLoading)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// アンロード
        /// </summary>
		public void Unload()
        {
            for (int i = 0; i < this.telopObjects.Length; i++)
            {
                if (null == this.telopObjects[i])
                {
                    //ロードが終わっていません.
                    continue;
                }

                // Destroyed entries are not nulled, but a destroyed Unity object compares equal to
                // null, so Open and Close treat these slots as not loaded.
                GameObject.Destroy(this.telopObjects[i]);

                this.loading[i] = false;
            }

            // Nothing is shown any more, so the next Open is accepted.
            this.currentType = Type.Undef;
            this.currentState = State.None;
        }

        /// <summary>
        /// テロップを開く
        /// </summary>
        /// <param name="telop">開くテロップ</param>
        public void Open(Type telop, object param = null)
        {
            // Only one telop can be current; Open is ignored until the previous one is finished,
            // deleted or unloaded.
            if (this.currentType != Type.Undef)
            {
                return;
            }

            int index = (int)telop;
            if (null == this.telopObjects[index])
            {
                return;
            }

            this.currentType = telop;

            this.telopObjects[index].SetActive(true);
            if (null != this.telopModule[index])
            {
                // The module receives param before the entrance animation is set, so its content
                // is in place before the telop is seen.
                this.telopModule[index].OnOpen(param);
            }

            Animator animator = this.telopObjects[index].GetComponent<Animator>();
            // Telops without the State parameter follow their Animator's default flow; their end
            // is detected from normalizedTime in OnRecieveStateUpdate.
            if (this.isWaitTelop[index])
            {
                animator.SetInteger(TelopManager.AnimParamaterName, ANIMSTATE_IN);
            }

            //ステートを取れるように登録する.
            CommonAnimationState.SetTarget(animator, this.gameObject);

            //状態戻しておく.
            this.currentState = State.Open;
        }

        /// <summary>
        /// 登場演出後のウェイトを抜けて退場演出に移行させる.
        /// Open中かWait中にしか使えません.
        /// </summary>
        public void Close()
        {
            // Only a telop still entering or holding can be sent out; otherwise the call does
            // nothing.
            if ((this.currentState != State.Open)
                && (this.currentState != State.Wait))
            {
                return;
            }

            if (this.currentType == Type.Undef)
            {
                return;
            }
            if (null == this.telopObjects[(int)this.currentType])
            {
                return;
            }

            if (this.isWaitTelop[(int)this.currentType] == false)
            {
                //ウェイト持ってないテロップは閉じられない.
                return;
            }

            Animator animator = this.telopObjects[(int)this.currentType].GetComponent<Animator>();			

            // Writing ANIMSTATE_OUT lets the Animator leave its hold; exiting the Out state later
            // sets End.
            animator.SetInteger(TelopManager.AnimParamaterName, ANIMSTATE_OUT);

            this.currentState = State.Close;
        }

        /// <summary>
        /// テロップが開いている ( Open アニメを再生した ) かどうか.
        /// </summary>
        /// <returns>trueオープン中 falseそうでない</returns>
        public bool IsOpen()
        {
            // True in every state but None, including End until OnUpdate clears it.
            if (this.currentState == State.None)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// アニメーション中かどうか
        /// </summary>
        /// <returns></returns>
        public bool IsInAnimation()
        {
            // Only the entrance counts as animating; Wait and Close return false.
            if (this.currentState != State.Open)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// PrefabをDestroy
        /// </summary>
        private void deleteTelop()
        {
            if (this.currentType == Type.Undef)
            {
                return;
            }
            if (null == this.telopObjects[(int)this.currentType])
            {
                return;
            }

            // The slot keeps the destroyed reference; resetting the state below frees Open for
            // another telop.
            GameObject.Destroy(this.telopObjects[(int)this.currentType]);

            this.currentType = Type.Undef;
            this.currentState = State.None;
        }

        //=================================================================
        #region IAnimationStateReciever
        //=================================================================

        public void OnRecieveStateEnter(CommonAnimationState state, Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            // Entering each animation state mirrors it into currentState, so Animator-driven
            // transitions update what IsOpen and IsInAnimation report.
            switch (state.state)
            {
                case AnimationState.In: this.currentState = State.Open; break;
                case AnimationState.Idle: this.currentState = State.Wait; break;
                case AnimationState.Out: this.currentState = State.Close; break;
            }
        }

        public void OnRecieveStateExit(CommonAnimationState state, Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            switch (state.state)
            {
                case AnimationState.In: break;
                case AnimationState.Idle: break;
                // Leaving Out is the finish signal for waiting telops; OnUpdate acts on End on its
                // next run.
                case AnimationState.Out: this.currentState = State.End; break;
            }
        }

        public void OnRecieveStateUpdate(CommonAnimationState state, Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            switch (state.state)
            {
                // Example: for a non-waiting telop, a clip whose normalizedTime reaches 1.0 during
                // In ends the telop with no Close call; waiting telops skip this check.
                case AnimationState.In:
                case AnimationState.Out:
                    {
                        //アニメーション物がウェイト待ちでないならば、
                        // 再生が終わったかどうかを演出が終了したかの判定とする.
                        if (!this.isWaitTelop[(int)this.currentType])
                        {
                            AnimatorStateInfo info = animator.GetCurrentAnimatorStateInfo(layerIndex);
                            if (1.0f <= info.normalizedTime)
                            {
                                this.currentState = State.End;
                            }
                        }
                    }
                    break;
                case AnimationState.Idle: break;
            }
        }
        #endregion
    }
}
