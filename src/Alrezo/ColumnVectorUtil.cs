using UnityEngine;

namespace Alrezo
{
	/// <summary>
	/// Applies Matrix2x2 to vectors taken as columns (M * v).
	/// </summary>
	public static class ColumnVectorUtil
	{
		/// <summary>
		/// Transforms x and y by the matrix. z is kept as it is.
		/// </summary>
		public static Vector3 Transform(Vector3 v, Matrix2x2 m)
		{
			return new Vector3(m.m00 * v.x + m.m01 * v.y, m.m10 * v.x + m.m11 * v.y, v.z);
		}

		/// <summary>
		/// The matrix that applies first and then second: second * first.
		/// </summary>
		public static Matrix2x2 Composite(Matrix2x2 first, Matrix2x2 second)
		{
			return second * first;
		}
	}
}
