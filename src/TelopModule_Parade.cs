/*
 * Writes the number passed to Open into turnText; a null param leaves the text as it was.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace QuavoNor
{
    /// <summary>
    /// 行進中テロップモジュールクラス
    /// </summary>
    public class TelopModule_Parade : TelopModuleBase
    {
        [SerializeField] private Text turnText = null;

        /// <summary>
        /// オープンしたタイミングで呼ばれる
        /// </summary>
        /// <param name="param"></param>
        public override void OnOpen(object param)
        {
            if (param == null)
            {
                return;
            }

            // Convert.ToInt32 accepts numeric types and numeric strings; a param of 3 shows "3".
            int turn = Convert.ToInt32(param);
            this.turnText.text = turn.ToString();
        }
    }
}
