/*
 * Fills a Text component from a MessageObject. The sheet whose name equals the current language's
 * enum name is chosen, and labelName is turned into a row index. That row's text, optionally
 * formatted with insert strings, and its font size are applied. The component registers with
 * LanguageManager on start and unregisters on destroy.
 */
using UnityEngine;
using UnityEngine.UI;
namespace QuavoNor
{
	/// <summary>
	/// ローカライズ可能なテキスト
	/// </summary>
	public class LocalizeText : BaseBehaviour
	{
		[SerializeField]
		private MessageObject	messageData;
		[SerializeField]
		private string			labelName;
		private string[]		insertText;
		private Text			textData;	// 表示処理用のパネルデータ
		/// <summary>
		/// Even when true, a row font size of 0 keeps the current size.
		/// </summary>
		[SerializeField]
		private bool			fontSize = true;	// フォントもローカライズするか
		/// <summary>
		/// STARTメソッド
		/// </summary>
		public override void OnStart()
		{
			SingletonBaseBehaviour<LanguageManager>.Instance.AddLocalizeText( this );
			textData = GetComponent<Text>();
			ApplyLocalizeData();
		}
		/// <summary>
		/// OnDestroyメソッド
		/// </summary>
		public override void OnDestroy()
		{
			if( null == SingletonBaseBehaviour<LanguageManager>.Instance )	return ;
			SingletonBaseBehaviour<LanguageManager>.Instance.RemoveLocalizeText( this );
		}
		/// <summary>
		/// ローカライズ適用
		/// </summary>
		public void ApplyLocalizeData()
		{
			if( null == messageData )	return ;
			if( null == SingletonBaseBehaviour<LanguageManager>.Instance )	return ;
			MessageObject.Sheet sheet = null;
			foreach( MessageObject.Sheet _sheet in messageData.sheets ){
				if( SingletonBaseBehaviour<LanguageManager>.Instance.Language.ToString() != _sheet.name )	continue ;
				sheet = _sheet;
				break;
			}
			// A language without a sheet keeps the text as it is.
			if( null == sheet )	return ;
			// GetEnumNo maps the label to the row index used within the chosen sheet.
			int listIndex		= messageData.GetEnumNo( labelName );
			bool isChangeFont	= fontSize && ( 0 != sheet.list[listIndex].FontSize );
			bool isChangeText	= ( null != insertText && 0 < insertText.Length );
			if( textData ){
				textData.text = sheet.list[listIndex].Text;
				if( isChangeText ){
					// Example: row text "{0} pts" with insert text "5" becomes "5 pts".
					textData.text = string.Format( textData.text, insertText );
				}
				if( isChangeFont ){
					textData.fontSize = sheet.list[listIndex].FontSize;
				}
			}
		}
		/// <summary>
		/// These setters only store values; ApplyLocalizeData must run afterwards for the Text to
		/// change.
		/// </summary>
		public void SetMessageData( MessageObject msgObject, string label )
		{
			messageData = msgObject;
			labelName = label;
		}
		public void SetMessageData( string label )
		{
			labelName = label;
		}
		public void SetInsertText( params string[] insertTextList )
		{
			insertText = insertTextList;
		}
	}
}
