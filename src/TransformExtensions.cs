/*
 * Extension helpers that overwrite or add to one component of a Transform's position, scale or
 * Euler angles. Each reads the whole vector, changes one field and writes the vector back, because
 * the Transform properties return copies.
 */
using UnityEngine;

namespace QuavoNor
{
	/// <summary>
	/// Transformの拡張メソッド (一成分だけ変える、足す).
	/// </summary>
	public static class TransformExtensions
	{
		public static void SetLocalPosition(this Transform transform, float x, float y, float z)
		{
			transform.localPosition = new Vector3(x, y, z);
		}

		public static void SetLocalPositionX(this Transform transform, float x)
		{
			Vector3 pos = transform.localPosition;
			pos.x = x;
			transform.localPosition = pos;
		}

		public static void SetLocalPositionY(this Transform transform, float y)
		{
			Vector3 pos = transform.localPosition;
			pos.y = y;
			transform.localPosition = pos;
		}

		public static void SetLocalPositionZ(this Transform transform, float z)
		{
			Vector3 pos = transform.localPosition;
			pos.z = z;
			transform.localPosition = pos;
		}

		public static void AddPositionZ(this Transform transform, float z)
		{
			// Works in world space, so on a parented transform that is rotated or scaled, the
			// local z can change by a different amount.
			Vector3 pos = transform.position;
			pos.z += z;
			transform.position = pos;
		}

		public static void AddLocalPositionZ(this Transform transform, float z)
		{
			Vector3 pos = transform.localPosition;
			pos.z += z;
			transform.localPosition = pos;
		}

		/// <summary>全軸同じ値のスケール.</summary>
		public static void SetLocalScale(this Transform transform, float scale)
		{
			transform.localScale = new Vector3(scale, scale, scale);
		}

		public static void SetLocalScaleX(this Transform transform, float x)
		{
			Vector3 scale = transform.localScale;
			scale.x = x;
			transform.localScale = scale;
		}

		public static void SetLocalEulerAngles(this Transform transform, float x, float y, float z)
		{
			transform.localEulerAngles = new Vector3(x, y, z);
		}

		public static void AddEulerAnglesY(this Transform transform, float y)
		{
			// The angles read back are derived from the stored rotation and can differ from the
			// values set earlier while giving the same orientation. Only y is changed before
			// writing them back.
			Vector3 angles = transform.eulerAngles;
			angles.y += y;
			transform.eulerAngles = angles;
		}
	}
}
