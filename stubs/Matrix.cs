// Stand-in for XNA 3.1's Microsoft.Xna.Framework.Matrix: only the members this game calls.
using System;

namespace Microsoft.Xna.Framework
{
    [Serializable]
    public struct Matrix
    {
        public float M11, M12, M13, M14;
        public float M21, M22, M23, M24;
        public float M31, M32, M33, M34;
        public float M41, M42, M43, M44;

        public static Matrix Identity
        {
            get
            {
                Matrix m = new Matrix();
                m.M11 = 1f;
                m.M22 = 1f;
                m.M33 = 1f;
                m.M44 = 1f;
                return m;
            }
        }

        public static Matrix CreateRotationX(float radians)
        {
            float c = (float)Math.Cos(radians);
            float s = (float)Math.Sin(radians);
            Matrix m = Identity;
            m.M22 = c;
            m.M23 = s;
            m.M32 = -s;
            m.M33 = c;
            return m;
        }

        public static Matrix CreateRotationY(float radians)
        {
            float c = (float)Math.Cos(radians);
            float s = (float)Math.Sin(radians);
            Matrix m = Identity;
            m.M11 = c;
            m.M13 = -s;
            m.M31 = s;
            m.M33 = c;
            return m;
        }

        public static Matrix CreateRotationZ(float radians)
        {
            float c = (float)Math.Cos(radians);
            float s = (float)Math.Sin(radians);
            Matrix m = Identity;
            m.M11 = c;
            m.M12 = s;
            m.M21 = -s;
            m.M22 = c;
            return m;
        }

        public static Matrix CreateScale(Vector3 scales)
        {
            Matrix m = Identity;
            m.M11 = scales.X;
            m.M22 = scales.Y;
            m.M33 = scales.Z;
            return m;
        }

        public static Matrix CreateTranslation(Vector3 position)
        {
            Matrix m = Identity;
            m.M41 = position.X;
            m.M42 = position.Y;
            m.M43 = position.Z;
            return m;
        }

        public static Matrix CreateLookAt(Vector3 cameraPosition, Vector3 target, Vector3 up)
        {
            Vector3 z = Vector3.Normalize(cameraPosition - target);
            Vector3 x = Vector3.Normalize(Vector3.Cross(up, z));
            Vector3 y = Vector3.Cross(z, x);
            Matrix m = Identity;
            m.M11 = x.X; m.M12 = y.X; m.M13 = z.X;
            m.M21 = x.Y; m.M22 = y.Y; m.M23 = z.Y;
            m.M31 = x.Z; m.M32 = y.Z; m.M33 = z.Z;
            m.M41 = -Vector3.Dot(x, cameraPosition);
            m.M42 = -Vector3.Dot(y, cameraPosition);
            m.M43 = -Vector3.Dot(z, cameraPosition);
            return m;
        }

        /// <summary>
        /// This stub has no argument checks. XNA throws ArgumentOutOfRangeException for a field of
        /// view outside (0, Pi), a non-positive near or far distance, or a near distance not less
        /// than the far one; here such values just give infinite or odd entries.
        /// </summary>
        public static Matrix CreatePerspectiveFieldOfView(float fieldOfView, float aspectRatio, float nearPlaneDistance, float farPlaneDistance)
        {
            float yScale = 1f / (float)Math.Tan(fieldOfView / 2f);
            float xScale = yScale / aspectRatio;
            Matrix m = new Matrix();
            m.M11 = xScale;
            m.M22 = yScale;
            m.M33 = farPlaneDistance / (nearPlaneDistance - farPlaneDistance);
            m.M34 = -1f;
            m.M43 = nearPlaneDistance * farPlaneDistance / (nearPlaneDistance - farPlaneDistance);
            return m;
        }

        // General 4x4 inverse by Gauss-Jordan elimination with partial pivoting.
        public static Matrix Invert(Matrix matrix)
        {
            // The work is done in double and only rounded to float at the end, so entries can
            // differ in the last bits from XNA's result, which is computed in float.
            Matrix m = matrix;
            double[,] a =
            {
                { m.M11, m.M12, m.M13, m.M14, 1, 0, 0, 0 },
                { m.M21, m.M22, m.M23, m.M24, 0, 1, 0, 0 },
                { m.M31, m.M32, m.M33, m.M34, 0, 0, 1, 0 },
                { m.M41, m.M42, m.M43, m.M44, 0, 0, 0, 1 }
            };
            for (int col = 0; col < 4; col++)
            {
                int pivot = col;
                for (int row = col + 1; row < 4; row++)
                {
                    if (Math.Abs(a[row, col]) > Math.Abs(a[pivot, col]))
                    {
                        pivot = row;
                    }
                }
                for (int k = 0; k < 8; k++)
                {
                    double t = a[col, k];
                    a[col, k] = a[pivot, k];
                    a[pivot, k] = t;
                }
                double p = a[col, col];
                for (int k = 0; k < 8; k++)
                {
                    a[col, k] /= p;
                }
                for (int row = 0; row < 4; row++)
                {
                    if (row == col)
                    {
                        continue;
                    }
                    double f = a[row, col];
                    for (int k = 0; k < 8; k++)
                    {
                        a[row, k] -= f * a[col, k];
                    }
                }
            }
            Matrix r;
            r.M11 = (float)a[0, 4]; r.M12 = (float)a[0, 5]; r.M13 = (float)a[0, 6]; r.M14 = (float)a[0, 7];
            r.M21 = (float)a[1, 4]; r.M22 = (float)a[1, 5]; r.M23 = (float)a[1, 6]; r.M24 = (float)a[1, 7];
            r.M31 = (float)a[2, 4]; r.M32 = (float)a[2, 5]; r.M33 = (float)a[2, 6]; r.M34 = (float)a[2, 7];
            r.M41 = (float)a[3, 4]; r.M42 = (float)a[3, 5]; r.M43 = (float)a[3, 6]; r.M44 = (float)a[3, 7];
            return r;
        }

        public static Matrix operator *(Matrix a, Matrix b)
        {
            Matrix r;
            r.M11 = a.M11 * b.M11 + a.M12 * b.M21 + a.M13 * b.M31 + a.M14 * b.M41;
            r.M12 = a.M11 * b.M12 + a.M12 * b.M22 + a.M13 * b.M32 + a.M14 * b.M42;
            r.M13 = a.M11 * b.M13 + a.M12 * b.M23 + a.M13 * b.M33 + a.M14 * b.M43;
            r.M14 = a.M11 * b.M14 + a.M12 * b.M24 + a.M13 * b.M34 + a.M14 * b.M44;
            r.M21 = a.M21 * b.M11 + a.M22 * b.M21 + a.M23 * b.M31 + a.M24 * b.M41;
            r.M22 = a.M21 * b.M12 + a.M22 * b.M22 + a.M23 * b.M32 + a.M24 * b.M42;
            r.M23 = a.M21 * b.M13 + a.M22 * b.M23 + a.M23 * b.M33 + a.M24 * b.M43;
            r.M24 = a.M21 * b.M14 + a.M22 * b.M24 + a.M23 * b.M34 + a.M24 * b.M44;
            r.M31 = a.M31 * b.M11 + a.M32 * b.M21 + a.M33 * b.M31 + a.M34 * b.M41;
            r.M32 = a.M31 * b.M12 + a.M32 * b.M22 + a.M33 * b.M32 + a.M34 * b.M42;
            r.M33 = a.M31 * b.M13 + a.M32 * b.M23 + a.M33 * b.M33 + a.M34 * b.M43;
            r.M34 = a.M31 * b.M14 + a.M32 * b.M24 + a.M33 * b.M34 + a.M34 * b.M44;
            r.M41 = a.M41 * b.M11 + a.M42 * b.M21 + a.M43 * b.M31 + a.M44 * b.M41;
            r.M42 = a.M41 * b.M12 + a.M42 * b.M22 + a.M43 * b.M32 + a.M44 * b.M42;
            r.M43 = a.M41 * b.M13 + a.M42 * b.M23 + a.M43 * b.M33 + a.M44 * b.M43;
            r.M44 = a.M41 * b.M14 + a.M42 * b.M24 + a.M43 * b.M34 + a.M44 * b.M44;
            return r;
        }

    }
}
