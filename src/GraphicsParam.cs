/*
 * Holds graphics settings edited in the Unity inspector: foreground and background colors for
 * fine, damaged and danger states, two border values, a gradient and an integer pattern count for
 * enemy coloring, all stored in a ScriptableObject asset made from the
 * ScriptableObject/GraphicsParam menu.
 */
using UnityEngine;

namespace QuavoNor
{
    [CreateAssetMenu(menuName = "ScriptableObject/GraphicsParam")]
    public class GraphicsParam : BaseScriptableObject<GraphicsParam>
    {
        /************************************************************/
        /*  Variable                                                */
        /************************************************************/
        [SerializeField]
        public Color ColorFine;
        [SerializeField]
        public Color ColorDamaged;
        [SerializeField]
        public Color ColorDanger;

        [SerializeField]
        public Color BackColorFine;
        [SerializeField]
        public Color BackColorDamaged;
        [SerializeField]
        public Color BackColorDanger;
        /// <summary>
        /// Range(0, 1) limits the inspector slider for both borders to values from 0 to 1.
        /// </summary>
        [SerializeField, Range(0, 1)]
        public float BorderDamaged;
        [SerializeField, Range(0, 1)]
        public float BorderDanger;

        [SerializeField]
        public Gradient NormalEnemyColor;

        [SerializeField]
        public int EnemyColorPattern;

    }//GraphicsParam
}//QuavoNor
