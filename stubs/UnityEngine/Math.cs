// Stand-in for the Unity engine's math types (Vector3, Quaternion, Mathf): only the members the
// robot cell's scripts call, with the engine's meaning (angles in degrees, Lerp/Slerp clamped).
// The arithmetic is handed on to System.Numerics.
using System;
using N = System.Numerics;

namespace UnityEngine
{
    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        internal Vector3(N.Vector3 v) : this(v.X, v.Y, v.Z) { }

        internal N.Vector3 Numerics => new N.Vector3(x, y, z);

        public static Vector3 zero => new Vector3(0f, 0f, 0f);
        public static Vector3 up => new Vector3(0f, 1f, 0f);
        public static Vector3 left => new Vector3(-1f, 0f, 0f);
        public static Vector3 right => new Vector3(1f, 0f, 0f);
        public static Vector3 forward => new Vector3(0f, 0f, 1f);

        public float sqrMagnitude => Numerics.LengthSquared();

        public Vector3 normalized
        {
            get
            {
                float length = Numerics.Length();
                return length > 1e-5f ? new Vector3(Numerics / length) : zero;
            }
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.Numerics + b.Numerics);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.Numerics - b.Numerics);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.Numerics * d);

        public static float Distance(Vector3 a, Vector3 b) => N.Vector3.Distance(a.Numerics, b.Numerics);

        public static float Dot(Vector3 a, Vector3 b) => N.Vector3.Dot(a.Numerics, b.Numerics);

        public static Vector3 Lerp(Vector3 a, Vector3 b, float t)
        {
            return new Vector3(N.Vector3.Lerp(a.Numerics, b.Numerics, Mathf.Clamp01(t)));
        }

        public static Vector3 ProjectOnPlane(Vector3 vector, Vector3 planeNormal)
        {
            float sqrNormal = planeNormal.sqrMagnitude;
            if (sqrNormal < float.Epsilon) return vector;
            return vector - planeNormal * (Dot(vector, planeNormal) / sqrNormal);
        }

        // Angle from `from` to `to` in degrees (-180..180), positive when it turns about `axis`.
        public static float SignedAngle(Vector3 from, Vector3 to, Vector3 axis)
        {
            float lengths = MathF.Sqrt(from.sqrMagnitude * to.sqrMagnitude);
            if (lengths < 1e-15f) return 0f;
            float cos = Mathf.Clamp(Dot(from, to) / lengths, -1f, 1f);
            float sign = Mathf.Sign(N.Vector3.Dot(axis.Numerics, N.Vector3.Cross(from.Numerics, to.Numerics)));
            return MathF.Acos(cos) * Mathf.Rad2Deg * sign;
        }
    }

    public struct Quaternion
    {
        /// <summary>
        /// The components are internal in this stub, while Unity exposes them as the public fields
        /// x, y, z and w.
        /// </summary>
        internal N.Quaternion q;

        internal Quaternion(N.Quaternion q)
        {
            this.q = q;
        }

        public static Quaternion identity => new Quaternion(N.Quaternion.Identity);

        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(a.q * b.q);

        public static Vector3 operator *(Quaternion rotation, Vector3 point)
        {
            return new Vector3(N.Vector3.Transform(point.Numerics, rotation.q));
        }

        // Degrees; the engine turns about Z, then X, then Y.
        public static Quaternion Euler(float x, float y, float z)
        {
            return new Quaternion(N.Quaternion.CreateFromYawPitchRoll(
                y * Mathf.Deg2Rad, x * Mathf.Deg2Rad, z * Mathf.Deg2Rad));
        }

        // The rotation that turns +Z onto `forward` and +Y as near to `upwards` as it can.
        public static Quaternion LookRotation(Vector3 forward, Vector3 upwards)
        {
            // A zero forward, or an upwards parallel to forward, gives NaN components here; Unity
            // instead logs and returns identity for a zero forward.
            N.Vector3 z = N.Vector3.Normalize(forward.Numerics);
            N.Vector3 x = N.Vector3.Normalize(N.Vector3.Cross(upwards.Numerics, z));
            N.Vector3 y = N.Vector3.Cross(z, x);
            var basis = new N.Matrix4x4(
                x.X, x.Y, x.Z, 0f,
                y.X, y.Y, y.Z, 0f,
                z.X, z.Y, z.Z, 0f,
                0f, 0f, 0f, 1f);
            return new Quaternion(N.Quaternion.CreateFromRotationMatrix(basis));
        }

        public static Quaternion AngleAxis(float angle, Vector3 axis)
        {
            return new Quaternion(N.Quaternion.CreateFromAxisAngle(
                N.Vector3.Normalize(axis.Numerics), angle * Mathf.Deg2Rad));
        }

        public static Quaternion Inverse(Quaternion rotation) => new Quaternion(N.Quaternion.Inverse(rotation.q));

        // Degrees, 0..180.
        public static float Angle(Quaternion a, Quaternion b)
        {
            float dot = Mathf.Abs(N.Quaternion.Dot(a.q, b.q));
            return dot > 1f - 1e-6f ? 0f : 2f * MathF.Acos(dot) * Mathf.Rad2Deg;
        }

        public static Quaternion Slerp(Quaternion a, Quaternion b, float t)
        {
            return new Quaternion(N.Quaternion.Slerp(a.q, b.q, Mathf.Clamp01(t)));
        }

        // Angle in degrees, 0..360.
        public void ToAngleAxis(out float angle, out Vector3 axis)
        {
            N.Quaternion n = N.Quaternion.Normalize(q);
            angle = 2f * MathF.Acos(Mathf.Clamp(n.W, -1f, 1f)) * Mathf.Rad2Deg;
            float sin = MathF.Sqrt(1f - n.W * n.W);
            axis = sin > 1e-6f ? new Vector3(n.X / sin, n.Y / sin, n.Z / sin) : Vector3.right;
        }
    }

    public static class Mathf
    {
        /// <summary>
        /// Internal in this stub; Unity's Mathf makes both constants public.
        /// </summary>
        internal const float Deg2Rad = MathF.PI / 180f;
        internal const float Rad2Deg = 180f / MathF.PI;

        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);

        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;

        public static float Clamp01(float value) => Clamp(value, 0f, 1f);

        public static int Max(int a, int b) => Math.Max(a, b);

        public static float Abs(float f) => Math.Abs(f);

        // As in the engine, Sign(0) is 1.
        public static float Sign(float f) => f >= 0f ? 1f : -1f;
    }
}
