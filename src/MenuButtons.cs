/*
 * Holds the four menu buttons as public serialized fields so other code can reach and wire them;
 * it has no behaviour of its own.
 */
using UnityEngine;
using UnityEngine.UI;

namespace QuavoNor
{
    public class MenuButtons : BaseBehaviour
    {
        // startButton.
        [SerializeField]
        public Button StartButton;

        // movieButton.
        [SerializeField]
        public Button MovieButton;

        // storeButton
        [SerializeField]
        public Button StoreButton;

        // optionButton.
        [SerializeField]
        public Button OptionButton;
    }

}
