using UnityEngine;

namespace QuavoNor
{
	/// <summary>
	/// Keypad.
	/// </summary>
	public class Keypad
	{
		/// <summary>
		/// Determines whether this instance is trigger back buton conditions.
		/// </summary>
		/// <returns><c>true</c> if this instance is trigger back buton conditions; otherwise, <c>false</c>.</returns>
		public static bool IsTriggerBackButon()
		{
			// On Android the back key arrives as Escape. True only on the frame the key is
			// pressed.
			return Input.GetKeyDown( KeyCode.Escape );
		}
	}
}
