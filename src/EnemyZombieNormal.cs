/*
 * Normal zombie that gives each period a tinted copy of its materials and caches that copy in
 * EnemyMaterials, so every normal zombie of one period shares one array.
 */
using UnityEngine;

namespace QuavoNor
{
	///普通のゾンビ
	public class EnemyZombieNormal : EnemyBase
	{
		Color getMaterialColor( int period )
		{
			int colorPattern = BaseScriptableObject<GraphicsParam>.Entity.EnemyColorPattern;
			// A pattern of 0 or 1 would divide by zero below, so the gradient start is used
			// instead.
			if ( colorPattern <= 1 ) return BaseScriptableObject<GraphicsParam>.Entity.NormalEnemyColor.Evaluate( 0f );
			// Periods cycle through the gradient: with a pattern of 4, period 6 gives 6 % 4 = 2,
			// and 2 / 3 ≈ 0.67.
			float colorRatio = (float)(period % colorPattern) / (float)(colorPattern - 1);
			return BaseScriptableObject<GraphicsParam>.Entity.NormalEnemyColor.Evaluate( colorRatio );
		}

		override public void Setup ( EnemyType type, int period, int activePosIndex = 0 )
		{
			base.Setup ( type, period, activePosIndex );

			if ( null == meshRenderer ) return;

			Material[] materials = SingletonBaseBehaviour<EnemyMaterials>.Instance.GetMaterial( period );
			if ( null == materials )
			{
				// Base materials are captured from this renderer only while the cache is empty.
				if ( 0 == SingletonBaseBehaviour<EnemyMaterials>.Instance.GetKeyCount() ) SingletonBaseBehaviour<EnemyMaterials>.Instance.SetBaseMaterials( meshRenderer );
				var baseMaterials = SingletonBaseBehaviour<EnemyMaterials>.Instance.GetBaseMaterials();
				materials = new Material[baseMaterials.Length];
				for( int i = 0; i < baseMaterials.Length; i++ )
				{
					// このままではエネミーマテリアル全体で共通してしまうので個別に生成する
					materials[i] = Instantiate( baseMaterials[i] );
				}
				// Only material index 1 is tinted, so the renderer needs at least two materials.
				materials[1].color = getMaterialColor( period );
				SingletonBaseBehaviour<EnemyMaterials>.Instance.Add( period, materials );
			}
			meshRenderer.materials = materials;
		}
	}
}
