using UnityEngine;

namespace QuavoNor
{
	/// <summary>
	/// ローカライズ設定（Resources/ScriptableObjects/LocalizeSet）
	/// </summary>
	public class LocalizeSet : BaseScriptableObject<LocalizeSet>
	{
		// 対応していない言語のときに使う言語
		public SystemLanguage DefaultLanguage = SystemLanguage.English;
	}
}
