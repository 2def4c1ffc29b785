// Stand-in for the geometry of the host's 3D library (namespace DentalBaseDotNet): vectors, matrices
// (column vectors, m * v), planes and boxes, with the members that the dental scanner base computes with.
using System;

namespace DentalBaseDotNet
{
    public struct Vec3
    {
        public double x;
        public double y;
        public double z;

        public Vec3(double x, double y, double z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vec3 AxisX
        {
            get
            {
                return new Vec3(1.0, 0.0, 0.0);
            }
        }

        public static Vec3 AxisY
        {
            get
            {
                return new Vec3(0.0, 1.0, 0.0);
            }
        }

        public static Vec3 AxisZ
        {
            get
            {
                return new Vec3(0.0, 0.0, 1.0);
            }
        }

        public bool isNaN_Or_Infinity
        {
            get
            {
                return Double.IsNaN(x) || Double.IsNaN(y) || Double.IsNaN(z)
                    || Double.IsInfinity(x) || Double.IsInfinity(y) || Double.IsInfinity(z);
            }
        }

        public bool isZeroVector
        {
            get
            {
                return x == 0.0 && y == 0.0 && z == 0.0;
            }
        }

        public double Length
        {
            get
            {
                return Math.Sqrt(Dot(this));
            }
        }

        /// <summary>
        /// Scales the vector to length 1; a zero vector stays as it is.
        /// </summary>
        public void Normalize()
        {
            double length = Length;
            if (length > 0.0)
            {
                x /= length;
                y /= length;
                z /= length;
            }
        }

        public Vec3 GetNormalized()
        {
            Vec3 v = this;
            v.Normalize();
            return v;
        }

        public double Dot(Vec3 v)
        {
            return x * v.x + y * v.y + z * v.z;
        }

        public Vec3 Cross(Vec3 v)
        {
            return new Vec3(y * v.z - z * v.y, z * v.x - x * v.z, x * v.y - y * v.x);
        }

        /// <summary>
        /// The angle between the two vectors, in radians from 0 to PI.
        /// </summary>
        public double CalculateInnerAngle(Vec3 v)
        {
            double cos = Dot(v) / (Length * v.Length);
            return Math.Acos(Math.Max(-1.0, Math.Min(1.0, cos)));
        }

        public static Vec3 operator -(Vec3 v)
        {
            return new Vec3(-v.x, -v.y, -v.z);
        }
    }

    /// <summary>
    /// A 4x4 matrix that transforms column vectors: (a * b) * v = a * (b * v).
    /// </summary>
    public class Matrix4
    {
        private readonly double[,] m_m = new double[4, 4];

        public static Matrix4 Identity
        {
            get
            {
                var m = new Matrix4();
                for (int i = 0; i < 4; i++)
                    m.m_m[i, i] = 1.0;
                return m;
            }
        }

        /// <summary>
        /// The right-handed rotation by angle (radians) about the axis through the origin.
        /// </summary>
        public static Matrix4 Rotation(Vec3 axis, double angle)
        {
            Vec3 a = axis.GetNormalized();
            double c = Math.Cos(angle), s = Math.Sin(angle), t = 1.0 - c;
            var m = Identity;
            m.m_m[0, 0] = t * a.x * a.x + c;
            m.m_m[0, 1] = t * a.x * a.y - s * a.z;
            m.m_m[0, 2] = t * a.x * a.z + s * a.y;
            m.m_m[1, 0] = t * a.x * a.y + s * a.z;
            m.m_m[1, 1] = t * a.y * a.y + c;
            m.m_m[1, 2] = t * a.y * a.z - s * a.x;
            m.m_m[2, 0] = t * a.x * a.z - s * a.y;
            m.m_m[2, 1] = t * a.y * a.z + s * a.x;
            m.m_m[2, 2] = t * a.z * a.z + c;
            return m;
        }

        public Matrix4 Transposed
        {
            get
            {
                var m = new Matrix4();
                for (int i = 0; i < 4; i++)
                    for (int j = 0; j < 4; j++)
                        m.m_m[i, j] = m_m[j, i];
                return m;
            }
        }

        /// <summary>
        /// Transforms a direction: the rotation part only, no translation.
        /// </summary>
        public Vec3 MultDirMatrix(Vec3 v)
        {
            return new Vec3(m_m[0, 0] * v.x + m_m[0, 1] * v.y + m_m[0, 2] * v.z,
                m_m[1, 0] * v.x + m_m[1, 1] * v.y + m_m[1, 2] * v.z,
                m_m[2, 0] * v.x + m_m[2, 1] * v.y + m_m[2, 2] * v.z);
        }

        public static Matrix4 operator *(Matrix4 a, Matrix4 b)
        {
            var m = new Matrix4();
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    for (int k = 0; k < 4; k++)
                        m.m_m[i, j] += a.m_m[i, k] * b.m_m[k, j];
            return m;
        }

        /// <summary>
        /// Transforms a point: rotation and translation.
        /// </summary>
        public static Vec3 operator *(Matrix4 m, Vec3 v)
        {
            Vec3 r = m.MultDirMatrix(v);
            return new Vec3(r.x + m.m_m[0, 3], r.y + m.m_m[1, 3], r.z + m.m_m[2, 3]);
        }
    }

    /// <summary>
    /// The plane of the points p with Normal · p = Distance; the normal is kept at length 1.
    /// </summary>
    public class CPlane
    {
        public CPlane(Vec3 normal, double distance)
        {
            Normal = normal.GetNormalized();
            Distance = distance;
        }

        public Vec3 Normal { get; private set; }

        public double Distance { get; private set; }

        /// <summary>
        /// The vector without its part along the normal.
        /// </summary>
        public Vec3 projectVector(Vec3 v)
        {
            double d = v.Dot(Normal);
            return new Vec3(v.x - d * Normal.x, v.y - d * Normal.y, v.z - d * Normal.z);
        }

        /// <summary>
        /// A unit vector in the plane: the normal crossed with the world axis least along it.
        /// </summary>
        public Vec3 BasisVector0
        {
            get
            {
                Vec3 n = Normal;
                Vec3 axis = Math.Abs(n.x) <= Math.Abs(n.y) && Math.Abs(n.x) <= Math.Abs(n.z) ? Vec3.AxisX
                    : Math.Abs(n.y) <= Math.Abs(n.z) ? Vec3.AxisY : Vec3.AxisZ;
                return n.Cross(axis).GetNormalized();
            }
        }

        /// <summary>
        /// The unit vector in the plane perpendicular to BasisVector0: Normal × BasisVector0.
        /// </summary>
        public Vec3 BasisVector1
        {
            get
            {
                return Normal.Cross(BasisVector0);
            }
        }
    }

    /// <summary>
    /// An axis-aligned box. The default box is empty, and so is one whose minimum exceeds its maximum.
    /// </summary>
    public struct ABox3
    {
        private readonly bool m_isSet;

        public ABox3(Vec3 min, Vec3 max)
            : this()
        {
            Min = min;
            Max = max;
            m_isSet = true;
        }

        public Vec3 Min { get; private set; }

        public Vec3 Max { get; private set; }

        public bool IsEmpty
        {
            get
            {
                return !m_isSet || Min.x > Max.x || Min.y > Max.y || Min.z > Max.z;
            }
        }

        public Vec3 Center
        {
            get
            {
                return new Vec3((Min.x + Max.x) / 2.0, (Min.y + Max.y) / 2.0, (Min.z + Max.z) / 2.0);
            }
        }
    }
}
