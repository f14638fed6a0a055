namespace Alrezo
{
	/// <summary>
	/// 2x2 matrix for column vectors: | m00 m01 |
	///                                | m10 m11 |
	/// </summary>
	public struct Matrix2x2
	{
		public float m00;
		public float m01;
		public float m10;
		public float m11;

		public Matrix2x2(float m00, float m01, float m10, float m11)
		{
			this.m00 = m00;
			this.m01 = m01;
			this.m10 = m10;
			this.m11 = m11;
		}

		/// <summary>
		/// Scales x by sx and y by sy.
		/// </summary>
		public static Matrix2x2 Scale(float sx, float sy)
		{
			return new Matrix2x2(sx, 0f, 0f, sy);
		}

		public float Determinant
		{
			get
			{
				return m00 * m11 - m01 * m10;
			}
		}

		/// <summary>
		/// The inverse, so that Inverse() * this is the identity. The matrix must not be singular.
		/// </summary>
		public Matrix2x2 Inverse()
		{
			float det = Determinant;
			return new Matrix2x2(m11 / det, -m01 / det, -m10 / det, m00 / det);
		}

		public static Matrix2x2 operator *(Matrix2x2 a, Matrix2x2 b)
		{
			return new Matrix2x2(
				a.m00 * b.m00 + a.m01 * b.m10,
				a.m00 * b.m01 + a.m01 * b.m11,
				a.m10 * b.m00 + a.m11 * b.m10,
				a.m10 * b.m01 + a.m11 * b.m11);
		}
	}
}
