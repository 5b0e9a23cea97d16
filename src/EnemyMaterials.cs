/*
 * Keeps one shared set of base materials cloned from a renderer, plus a dictionary of material
 * arrays keyed by an int that callers use as a period. A caller first tries GetMaterial. On a miss
 * it builds a new array from GetBaseMaterials and registers it with Add. GetKeyCount and GetKeys
 * expose the cached keys through one reused array.
 */
using UnityEngine;
using System.Collections.Generic;

namespace QuavoNor
{
	///敵で使うマテリアルを保存しておくクラス それぞれ使われている場所でnewして使うことを想定してる
	public class EnemyMaterials : SingletonBaseBehaviour<EnemyMaterials>
	{
		/// <summary>
		/// GetKeys copies into this array, which grows when more than eight periods are cached.
		/// </summary>
		const int KEY_ARRAY_SIZE = 8;
		/// <summary>
		/// Filler value for keyArray slots; OnAwake writes it into every slot.
		/// </summary>
		const int UNUSED_KEY = -1;

		Material[] baseMaterials = null;
		//キーは期間で取る
		Dictionary<int, Material[]> materials = new Dictionary<int, Material[]>();
		/// <summary>
		/// GetKeys returns this same array each time, and the array only ever grows, so only its
		/// first GetKeyCount entries are current: after 10 keys it holds 10 slots, and with 3 keys
		/// later, slots 3 to 9 keep old values.
		/// </summary>
		int[] keyArray = new int[KEY_ARRAY_SIZE];//GetKeyCountとGetKeysを使ってな

		public override void OnAwake ()
		{
			for( int i = 0; i < keyArray.Length; i++ ) keyArray[i] = UNUSED_KEY;
			materials.Clear ();
		}

		public override void OnDestroy ()
		{
			base.OnDestroy ();
			materials.Clear ();
		}
		public void SetBaseMaterials ( Renderer renderer )
		{
			baseMaterials = new Material[renderer.materials.Length];
			// Each slot gets its own Instantiate copy, and calling this again replaces the whole
			// array.
			for( int i = 0; i < baseMaterials.Length; i++ ) baseMaterials[i] = Instantiate( renderer.materials[i] );
		}
		public Material[] GetBaseMaterials ()
		{
			return baseMaterials;
		}
		/// 使わないときにはRemove
		public void Add ( int key, Material[] mat )
		{
			// A duplicate key is ignored, so the first array stored for a key stays.
			if ( true == materials.ContainsKey( key ) ) return;
			materials.Add( key, mat );
		}
		public void Remove ( int key )
		{
			if ( false == materials.ContainsKey( key ) ) return;
			materials.Remove( key );
		}
		public Material[] GetMaterial ( int key )
		{
			// An unknown key returns null, which callers treat as a cache miss.
			if ( false == materials.ContainsKey( key ) ) return null;
			return materials[key];
		}
		public int[] GetKeys ()
		{
			var keys = materials.Keys;
			if ( keyArray.Length < keys.Count ) keyArray = new int[keys.Count];
			keys.CopyTo( keyArray, 0 );
			return keyArray;
		}
		public int GetKeyCount ()
		{
			return materials.Keys.Count;
		}
	}
}
