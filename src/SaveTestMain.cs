/*
 * Exercises the save system with a three-field record. Start gets a handle from SaveDataManager,
 * binds it to a file name and the testData instance, then fills in sample values. The Save and
 * Load buttons call the handle, and testData's write and read methods define the field order used
 * on both sides.
 */
using QuavoNor;
using System;
using UnityEngine;

public class SaveTestMain : MonoBehaviour
{
	private SaveDataHandle			saveHandle;		// セーブデータハンドル.

	private testData				testBuffer	= new testData();

	// 保存データ.
	[Serializable]
	public class testData : SaveDataFormatBase
	{
		/// <summary>
		/// Each field is held in a CryptInt or CryptFloat and reached through a plain property.
		/// </summary>
		private CryptInt		crIntData		= new CryptInt();
		private CryptInt		crIntData2		= new CryptInt();
		private CryptFloat		crFloatData		= new CryptFloat();

		public int IntData	{ get { return this.crIntData.value; } set { this.crIntData.value = value; } }
		public int IntData2	{ get { return this.crIntData2.value; } set { this.crIntData2.value = value; } }
		public float FloatData	{ get { return this.crFloatData.value; } set { this.crFloatData.value = value; } }

		/// <summary>
		/// 保存データ書き込み用.
		/// </summary>
		public override void WriteSaveData( QuavoNor.SaveDataBuffer saveBuffer )
		{
			// The read order below must match this write order exactly, or values land in the
			// wrong fields.
			saveBuffer.WriteInt(    IntData   );
			saveBuffer.WriteInt(    IntData2  );
			saveBuffer.WriteFloat(  FloatData );
		}
		/// <summary>
		/// 保存データ読み込み用.
		/// </summary>
		public override void ReadSaveData( QuavoNor.SaveDataBuffer saveBuffer )
		{
			IntData		= saveBuffer.ReadInt();
			IntData2	= saveBuffer.ReadInt();
			FloatData	= saveBuffer.ReadFloat();
		}

	}


	// Use this for initialization
	void Start(){
		this.saveHandle	= SingletonBaseBehaviour<SaveDataManager>.Instance.Create();
		// The handle keeps the testBuffer instance, so values set on it afterwards are what Save
		// writes.
		this.saveHandle.Init( "testData.sav", this.testBuffer );
		this.testBuffer.IntData		= 1;
		this.testBuffer.IntData2	= 2;
		this.testBuffer.FloatData	= 3.4f;
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	void OnGUI()
	{
		if( GUI.Button( new Rect(10, 10, 100, 30), "Save" ) == true )
		{
			this.saveHandle.Save();
		}

		if( GUI.Button( new Rect(10, 50, 100, 30), "Load" ) == true )
		{
			if( this.saveHandle.Load() == true )
			{
				// The loaded record is fetched back from the handle and cast to testData.
				testData	data	= this.saveHandle.GetSaveData() as testData;
			}
		}
	}
}
