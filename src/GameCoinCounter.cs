/*
 * A singleton behaviour whose awake, start and update hooks are all empty, adding nothing beyond
 * what its base class does.
 */
using UnityEngine;
using UnityEngine.UI;

namespace QuavoNor
{
    /// <summary>
    /// ゲームで使用する金額表示.
    /// </summary>
    public class GameCoinCounter : SingletonBaseBehaviour<GameCoinCounter>
    {
        public override void OnAwake()
        {
            
        }

        public override void OnStart()
        {

        }
        
        public override void OnUpdate()
        {

        }
    }
}
