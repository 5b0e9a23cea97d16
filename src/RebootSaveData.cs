/*
 * Holds the state of an interrupted game and writes it to a SaveDataBuffer or reads it back. The
 * scalar fields come first in a fixed order. The enemy, gimmick and gimmick-order lists follow,
 * each as a count and then its entries. ReadSaveData must mirror WriteSaveData field for field.
 * Empty lists are kept as null and report a count of 0. Clear resets everything to the state that
 * IsNoReboot reports as having no reboot.
 */
namespace QuavoNor
{
	/*****************************************************************************
		リブート(中断したゲームの再開)用セーブデータ
	*****************************************************************************/
	public class RebootSaveData : SaveDataFormatBase
	{
		// 敵1体分.
		public struct EnemyData
		{
			public int		Type;		// (int)EnemyType
			public int		Period;
			public float	Hp;
			public float	MaxHp;
			public int		PosX;
			public int		PosZ;
			public int		ActivePos;
		}

		// ギミック1つ分.
		public struct GimmickData
		{
			public int		Type;		// (int)GimmickType
			public int		PosX;
			public int		PosZ;
		}

		// 1ターン分のギミック出現数.
		public struct GimmickOrderData
		{
			public int		BombCount;
			public int		BallCount;
			public int		LaserCount;
		}


		/*****************************************************/
		// 要素アクセス
		public int TotalTurn { get; set; }
		public int Period { get; set; }
		public int Turn { get; set; }
		public int BallCount { get; set; }
		public float BallPosX { get; set; }
		public int ContinueCount { get; set; }
		public bool LaserMode { get; set; }
		public int ContinueTurn { get; set; }
		public bool BossReserve { get; set; }
		public int GoldZombieTurn { get; set; }
		public int RollerCount { get; set; }
		public int MaxCombo { get; set; }

		// Each list is null when empty; each count is its list's length.
		public EnemyData[] EnemyDataList { get; private set; }
		public GimmickData[] GimmickDataList { get; private set; }
		public GimmickOrderData[] GimmickOrderDataList { get; private set; }

		/// <summary>
		/// A null list reports 0, so the write loops and IsNoReboot need no null check of their
		/// own.
		/// </summary>
		public int EnemyCount { get { return (EnemyDataList == null) ? 0 : EnemyDataList.Length; } }
		public int GimmickCount { get { return (GimmickDataList == null) ? 0 : GimmickDataList.Length; } }
		public int GimmickOrderCount { get { return (GimmickOrderDataList == null) ? 0 : GimmickOrderDataList.Length; } }


		/*****************************************************/
		// 初期化 (リブートデータ無し)
		public void Clear() {
			TotalTurn = 0;
			Period = 0;
			Turn = 0;
			BallCount = 0;
			BallPosX = 0f;
			ContinueCount = 0;
			LaserMode = false;
			ContinueTurn = 0;
			BossReserve = false;
			GoldZombieTurn = 0;
			RollerCount = 0;
			MaxCombo = 0;
			EnemyDataList = null;
			GimmickDataList = null;
			GimmickOrderDataList = null;
		}

		// 敵データ設定 (null = 敵なし). The array is copied.
		public void SetEnemyData(EnemyData[] data) {
			// An empty array is stored as null, so a list read back with count 0 ends up null,
			// just as after Clear.
			EnemyDataList = (data == null || data.Length == 0) ? null : (EnemyData[])data.Clone();
		}

		// ギミックデータ設定 (null = なし). The arrays are copied.
		public void SetGimmickData(GimmickData[] data, GimmickOrderData[] orderData) {
			GimmickDataList = (data == null || data.Length == 0) ? null : (GimmickData[])data.Clone();
			GimmickOrderDataList = (orderData == null || orderData.Length == 0) ? null : (GimmickOrderData[])orderData.Clone();
		}

		// リブートデータが無いか: nothing has been stored since Clear (no turn played, no enemy, no gimmick).
		public bool IsNoReboot() {
			// Only TotalTurn and the enemy and gimmick counts are checked. For example, Period 3
			// with TotalTurn 0 and no enemies or gimmicks still reports no reboot.
			return (TotalTurn == 0) && (EnemyCount == 0) && (GimmickCount == 0);
		}


		/*****************************************************/
		// セーブデータ読み書き
		override public void WriteSaveData(SaveDataBuffer saveBuffer) {
			// This order is the file format. Each field must be read back by ReadSaveData at the
			// same position and with the same type, or every later value shifts.
			saveBuffer.WriteInt(TotalTurn);
			saveBuffer.WriteInt(Period);
			saveBuffer.WriteInt(Turn);
			saveBuffer.WriteInt(BallCount);
			saveBuffer.WriteFloat(BallPosX);
			saveBuffer.WriteInt(ContinueCount);
			saveBuffer.WriteBool(LaserMode);
			saveBuffer.WriteInt(ContinueTurn);
			saveBuffer.WriteBool(BossReserve);
			saveBuffer.WriteInt(GoldZombieTurn);
			saveBuffer.WriteInt(RollerCount);
			saveBuffer.WriteInt(MaxCombo);

			// Each list is prefixed with its count, which readCount checks on load. A null list
			// writes 0 and no entries.
			saveBuffer.WriteInt(EnemyCount);
			for (int i = 0; i < EnemyCount; i++) {
				EnemyData e = EnemyDataList[i];
				saveBuffer.WriteInt(e.Type);
				saveBuffer.WriteInt(e.Period);
				saveBuffer.WriteFloat(e.Hp);
				saveBuffer.WriteFloat(e.MaxHp);
				saveBuffer.WriteInt(e.PosX);
				saveBuffer.WriteInt(e.PosZ);
				saveBuffer.WriteInt(e.ActivePos);
			}

			saveBuffer.WriteInt(GimmickCount);
			for (int i = 0; i < GimmickCount; i++) {
				GimmickData g = GimmickDataList[i];
				saveBuffer.WriteInt(g.Type);
				saveBuffer.WriteInt(g.PosX);
				saveBuffer.WriteInt(g.PosZ);
			}

			saveBuffer.WriteInt(GimmickOrderCount);
			for (int i = 0; i < GimmickOrderCount; i++) {
				GimmickOrderData o = GimmickOrderDataList[i];
				saveBuffer.WriteInt(o.BombCount);
				saveBuffer.WriteInt(o.BallCount);
				saveBuffer.WriteInt(o.LaserCount);
			}
		}


		override public void ReadSaveData(SaveDataBuffer saveBuffer) {
			// Reads follow the write order exactly. A file that ends early makes the buffer throw
			// InvalidDataException.
			TotalTurn = saveBuffer.ReadInt();
			Period = saveBuffer.ReadInt();
			Turn = saveBuffer.ReadInt();
			BallCount = saveBuffer.ReadInt();
			BallPosX = saveBuffer.ReadFloat();
			ContinueCount = saveBuffer.ReadInt();
			LaserMode = saveBuffer.ReadBool();
			ContinueTurn = saveBuffer.ReadInt();
			BossReserve = saveBuffer.ReadBool();
			GoldZombieTurn = saveBuffer.ReadInt();
			RollerCount = saveBuffer.ReadInt();
			MaxCombo = saveBuffer.ReadInt();

			// The count is checked before the array is allocated, so a damaged count cannot
			// request a huge array.
			EnemyData[] enemies = new EnemyData[readCount(saveBuffer)];
			for (int i = 0; i < enemies.Length; i++) {
				enemies[i].Type = saveBuffer.ReadInt();
				enemies[i].Period = saveBuffer.ReadInt();
				enemies[i].Hp = saveBuffer.ReadFloat();
				enemies[i].MaxHp = saveBuffer.ReadFloat();
				enemies[i].PosX = saveBuffer.ReadInt();
				enemies[i].PosZ = saveBuffer.ReadInt();
				enemies[i].ActivePos = saveBuffer.ReadInt();
			}
			// SetEnemyData copies the array and turns a zero-length one into null.
			SetEnemyData(enemies);

			GimmickData[] gimmicks = new GimmickData[readCount(saveBuffer)];
			for (int i = 0; i < gimmicks.Length; i++) {
				gimmicks[i].Type = saveBuffer.ReadInt();
				gimmicks[i].PosX = saveBuffer.ReadInt();
				gimmicks[i].PosZ = saveBuffer.ReadInt();
			}

			GimmickOrderData[] orders = new GimmickOrderData[readCount(saveBuffer)];
			for (int i = 0; i < orders.Length; i++) {
				orders[i].BombCount = saveBuffer.ReadInt();
				orders[i].BallCount = saveBuffer.ReadInt();
				orders[i].LaserCount = saveBuffer.ReadInt();
			}
			// Gimmicks and orders are stored together, and only after both have been read.
			SetGimmickData(gimmicks, orders);
		}

		// 個数読み込み (不正な値はデータ破損).
		private static readonly int COUNT_MAX = 10000;
		/// <summary>
		/// Counts outside 0..10000 throw InvalidDataException. For example, -1 or 10001 fails, and
		/// SaveDataHandle.Load reports that as damaged data.
		/// </summary>
		private static int readCount(SaveDataBuffer saveBuffer) {
			int count = saveBuffer.ReadInt();
			if (count < 0 || COUNT_MAX < count) {
				throw new System.IO.InvalidDataException("bad count " + count);
			}
			return count;
		}
	}

} // QuavoNor
