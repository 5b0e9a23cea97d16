/*
 * Stores spreadsheet contents as a ScriptableObject asset: per-sheet lists of names, row and cell
 * maxima and start indexes, plus flat lists of cell strings and colour values.
 */
using UnityEngine;
using System.Collections.Generic;

namespace QuavoNor
{
	/// <summary>
	/// Excel data.
	/// </summary>
	public class ExcelData : ScriptableObject
	{
		public List<int> rowMaxes = new List<int>();
		public List<int> cellMaxes = new List<int>();
		public List<string> sheetNames = new List<string>();
		public List<int> startIndexes = new List<int>();
		// default data.
		public List<string> cellDatas = new List<string>();
		public List<int> cellColors = new List<int>();
	}
}
