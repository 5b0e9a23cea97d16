using UnityEngine;
using UnityEngine.UI;

namespace QuavoNor
{
    /// <summary>
    /// テロップモジュール基底クラス
    /// </summary>
    public class TelopModuleBase : BaseBehaviour
    {
        /// <summary>
        /// オープンしたタイミングで呼ばれる
        /// </summary>
        /// <param name="param"></param>
        public virtual void OnOpen(object param)
        {

        }
    }
}
