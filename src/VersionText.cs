/*
 * Writes "Ver. " plus the application version into the attached Text when the component wakes.
 */
using UnityEngine;
using UnityEngine.UI;

namespace QuavoNor
{
    [RequireComponent(typeof(Text))]

	public class VersionText : BaseBehaviour
    {
        public override void OnAwake()
        {
            Text text = GetComponent<Text>();
            if (null != text)
            {
                text.text = "Ver. " + Application.version;
            }
        }
    }
}
