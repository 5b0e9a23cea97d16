/*
 * Serializable pairing of an integer label with an EffectModule prefab, listed in
 * EffectManager.PrefabList.
 */
using UnityEngine;

namespace QuavoNor
{
	[System.Serializable]
	public class EffectData  {
		public int Label;
		public EffectModule Prefab;

		public EffectData(int label, EffectModule prefab)
		{
			this.Label = label;
			this.Prefab = prefab;
		}
	}
}
