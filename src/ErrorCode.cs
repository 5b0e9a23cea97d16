/*
 * ScriptableObject asset holding a list that maps integer error codes to info text.
 * GetErrorCodeText scans the list in order and returns the first matching Info, or null when no
 * entry matches.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

namespace QuavoNor
{
	[CreateAssetMenu(menuName = "ScriptableObject/ErrorCode")]
	public class ErrorCode : BaseScriptableObject<ErrorCode>
	{
		[Serializable]
		public class Data
		{
			public int ErrorCode = 0;
			public string Info = null;
		}
		public List<Data> List;

		public string GetErrorCodeText( int errorCode )
		{
			for( int i = 0; i < List.Count; i++ )
			{
				if( List[i].ErrorCode == errorCode )
				{
					return List[i].Info;
				}
			}
			return null;
		}
	}
}
