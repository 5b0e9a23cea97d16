/*
 * Counts game progress as a total turn count plus the current period and the turn within it, which
 * wraps after PeriodTurn turns. Reboot restores the three values from save data only when they
 * agree.
 */
using UnityEngine;
using QuavoNor;


//****************************************
//
// レベルマネージャー
//
//****************************************
namespace QuavoNor
{
	public class LevelManager : BaseBehaviour
	{
		//--------------------------------
		// メンバ変数
		//--------------------------------
		private int		totalTurnCount;
		private int		periodCount;
		private int		turnCount;


		//-----------------------------
		// 属性
		//-----------------------------
		//ターン数
		public int TotalTurnCount { get { return this.totalTurnCount; } }

		//ピリオド数
		public int PeriodCount { get { return this.periodCount; } }

		//セット数
		public int TurnCount { get { return this.turnCount; } }
		
		/// <summary>
		/// 準備
		/// </summary>
		public void Setup()
		{
			this.totalTurnCount = 0;
			this.periodCount=0;
			this.turnCount=0;
		}

		
		/// <summary>
		/// ターンを進める
		/// </summary>
		public void AddTurn()
		{
			this.totalTurnCount++;
			this.turnCount++;
			// Example: with PeriodTurn 4, the fourth AddTurn of a period takes turnCount to 4, so
			// the period advances and the turn resets to 0.
			if( BaseScriptableObject<GameParam>.Entity.PeriodTurn <= this.turnCount ){
				this.periodCount++;
				this.turnCount=0;
			}
		}


		/// <summary>
		/// リブート
		/// </summary>
		public bool Reboot( RebootSaveData data )
		{
			//データのパスチェック用
			int	turn = BaseScriptableObject<GameParam>.Entity.PeriodTurn * data.Period + data.Turn;
			// The total must equal PeriodTurn × Period + Turn, for example 4 × 2 + 1 = 9;
			// otherwise nothing is restored.
			if( turn != data.TotalTurn ){
				return false;
			}

			//情報の反映
			this.totalTurnCount = data.TotalTurn;
			this.periodCount = data.Period;
			this.turnCount = data.Turn;
			
			return true;
		}


		/// <summary>
		/// 情報をDebug用に強制追加
		/// </summary>
		[System.Diagnostics.Conditional("DEBUG_MODE")]
		public void dbgAddPeriod( int value )
		{
			// The Conditional attribute drops calls to this when DEBUG_MODE is not defined; the
			// turn within the period is left unchanged.
			this.periodCount += value;
			this.totalTurnCount += BaseScriptableObject<GameParam>.Entity.PeriodTurn * value;
		}

		/// <summary>
		/// 情報をDebug用に強制追加
		/// </summary>
		[System.Diagnostics.Conditional("DEBUG_MODE")]
		public void dbgAddTurn( int value )
		{
			for( int i=0; i<value; i++ ){
				this.AddTurn();
			}
		}

	}
}
