// Engine stand-in: vectors, rotations, matrices, colours, rectangles and maths helpers (replaces the game engine's API; no rendering or simulation).
using System;
using System.Globalization;

namespace UnityEngine
{
	public struct Vector2
	{
		public float x;
		public float y;

		public Vector2( float x, float y )
		{
			this.x = x;
			this.y = y;
		}

		public static Vector2 zero { get { return new Vector2( 0f, 0f ); } }
		public static implicit operator Vector3( Vector2 v ) { return new Vector3( v.x, v.y, 0f ); }
		public static implicit operator Vector2( Vector3 v ) { return new Vector2( v.x, v.y ); }

		public override string ToString()
		{
			return string.Format( CultureInfo.InvariantCulture, "({0:F1}, {1:F1})", x, y );
		}
	}

	public struct Vector3
	{
		public float x;
		public float y;
		public float z;

		public Vector3( float x, float y, float z )
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public static Vector3 zero { get { return new Vector3( 0f, 0f, 0f ); } }
		internal static Vector3 one { get { return new Vector3( 1f, 1f, 1f ); } }
		public static Vector3 up { get { return new Vector3( 0f, 1f, 0f ); } }
		internal static Vector3 right { get { return new Vector3( 1f, 0f, 0f ); } }
		internal static Vector3 forward { get { return new Vector3( 0f, 0f, 1f ); } }

		public float sqrMagnitude { get { return x * x + y * y + z * z; } }
		public float magnitude { get { return (float)Math.Sqrt( sqrMagnitude ); } }

		public Vector3 normalized
		{
			get
			{
				float m = magnitude;
				return m > 1e-5f ? this / m : zero;
			}
		}

		internal static Vector3 Cross( Vector3 a, Vector3 b )
		{
			return new Vector3( a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x );
		}

		public static float Distance( Vector3 a, Vector3 b )
		{
			return ( a - b ).magnitude;
		}

		internal static Vector3 Scale( Vector3 a, Vector3 b )
		{
			return new Vector3( a.x * b.x, a.y * b.y, a.z * b.z );
		}

		/// <summary>t is clamped to 0..1.</summary>
		public static Vector3 Lerp( Vector3 a, Vector3 b, float t )
		{
			t = Mathf.Clamp01( t );
			return a + ( b - a ) * t;
		}

		public static Vector3 operator +( Vector3 a, Vector3 b ) { return new Vector3( a.x + b.x, a.y + b.y, a.z + b.z ); }
		public static Vector3 operator -( Vector3 a, Vector3 b ) { return new Vector3( a.x - b.x, a.y - b.y, a.z - b.z ); }
		public static Vector3 operator -( Vector3 a ) { return new Vector3( -a.x, -a.y, -a.z ); }
		public static Vector3 operator *( Vector3 a, float d ) { return new Vector3( a.x * d, a.y * d, a.z * d ); }
		public static Vector3 operator /( Vector3 a, float d ) { return new Vector3( a.x / d, a.y / d, a.z / d ); }

		/// <summary>Equal when closer than 1e-5.</summary>
		public static bool operator ==( Vector3 a, Vector3 b ) { return ( a - b ).sqrMagnitude < 1e-10f; }
		public static bool operator !=( Vector3 a, Vector3 b ) { return !( a == b ); }

		public override bool Equals( object other )
		{
			if( !( other is Vector3 ) )
				return false;
			Vector3 o = (Vector3)other;
			return x.Equals( o.x ) && y.Equals( o.y ) && z.Equals( o.z );
		}

		public override int GetHashCode()
		{
			return x.GetHashCode() ^ ( y.GetHashCode() << 2 ) ^ ( z.GetHashCode() >> 2 );
		}

		public override string ToString()
		{
			return string.Format( CultureInfo.InvariantCulture, "({0:F1}, {1:F1}, {2:F1})", x, y, z );
		}
	}

	/// <summary>A rotation. Euler angles in degrees, applied about z, then x, then y.</summary>
	public struct Quaternion
	{
		public float x;
		public float y;
		public float z;
		public float w;

		public Quaternion( float x, float y, float z, float w )
		{
			this.x = x;
			this.y = y;
			this.z = z;
			this.w = w;
		}

		public static Quaternion identity { get { return new Quaternion( 0f, 0f, 0f, 1f ); } }

		public static Quaternion AngleAxis( float angle, Vector3 axis )
		{
			Vector3 n = axis.normalized;
			double half = angle * Mathf.Deg2Rad * 0.5;
			float s = (float)Math.Sin( half );
			return new Quaternion( n.x * s, n.y * s, n.z * s, (float)Math.Cos( half ) );
		}

		internal static Quaternion Euler( float x, float y, float z )
		{
			return AngleAxis( y, Vector3.up ) * AngleAxis( x, Vector3.right ) * AngleAxis( z, Vector3.forward );
		}

		internal static Quaternion Euler( Vector3 euler )
		{
			return Euler( euler.x, euler.y, euler.z );
		}

		internal Vector3 eulerAngles
		{
			get
			{
				// Rotation matrix entries of this quaternion (R = Ry * Rx * Rz).
				float m02 = 2f * ( x * z + w * y );
				float m22 = 1f - 2f * ( x * x + y * y );
				float m12 = 2f * ( y * z - w * x );
				float m10 = 2f * ( x * y + w * z );
				float m11 = 1f - 2f * ( x * x + z * z );
				float m00 = 1f - 2f * ( y * y + z * z );
				float m20 = 2f * ( x * z - w * y );
				float sx = Mathf.Clamp( -m12, -1f, 1f );
				double ax = Math.Asin( sx );
				double ay, az;
				if( Math.Abs( sx ) < 0.99999f )
				{
					ay = Math.Atan2( m02, m22 );
					az = Math.Atan2( m10, m11 );
				}
				else
				{
					ay = Math.Atan2( -m20, m00 );
					az = 0;
				}
				return new Vector3( Wrap( ax ), Wrap( ay ), Wrap( az ) );
			}
		}

		private static float Wrap( double radians )
		{
			float d = (float)( radians * Mathf.Rad2Deg ) % 360f;
			return d < 0f ? d + 360f : d;
		}

		internal static Quaternion Inverse( Quaternion q )
		{
			float n = q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w;
			if( n <= 0f )
				return identity;
			return new Quaternion( -q.x / n, -q.y / n, -q.z / n, q.w / n );
		}

		/// <summary>A rotation whose forward is 'forward' and whose up is as close to 'upwards' as it can be.</summary>
		internal static Quaternion LookRotation( Vector3 forward, Vector3 upwards )
		{
			Vector3 f = forward.normalized;
			// A zero or near-zero forward gives identity silently in this stub, unlike Unity,
			// which also logs a console message that the look rotation viewing vector is zero.
			if( f.sqrMagnitude == 0f )
				return identity;
			Vector3 r = Vector3.Cross( upwards, f );
			if( r.sqrMagnitude < 1e-10f )
				r = Vector3.Cross( Math.Abs( f.x ) < 0.9f ? Vector3.right : Vector3.forward, f );
			r = r.normalized;
			Vector3 u = Vector3.Cross( f, r );
			return FromBasis( r, u, f );
		}

		// Columns r, u, f of a rotation matrix to a quaternion.
		private static Quaternion FromBasis( Vector3 r, Vector3 u, Vector3 f )
		{
			float trace = r.x + u.y + f.z;
			Quaternion q;
			if( trace > 0f )
			{
				float s = (float)Math.Sqrt( trace + 1f ) * 2f;
				q = new Quaternion( ( u.z - f.y ) / s, ( f.x - r.z ) / s, ( r.y - u.x ) / s, 0.25f * s );
			}
			else if( r.x > u.y && r.x > f.z )
			{
				float s = (float)Math.Sqrt( 1f + r.x - u.y - f.z ) * 2f;
				q = new Quaternion( 0.25f * s, ( u.x + r.y ) / s, ( f.x + r.z ) / s, ( u.z - f.y ) / s );
			}
			else if( u.y > f.z )
			{
				float s = (float)Math.Sqrt( 1f + u.y - r.x - f.z ) * 2f;
				q = new Quaternion( ( u.x + r.y ) / s, 0.25f * s, ( f.y + u.z ) / s, ( f.x - r.z ) / s );
			}
			else
			{
				float s = (float)Math.Sqrt( 1f + f.z - r.x - u.y ) * 2f;
				q = new Quaternion( ( f.x + r.z ) / s, ( f.y + u.z ) / s, 0.25f * s, ( r.y - u.x ) / s );
			}
			return q;
		}

		public static Quaternion operator *( Quaternion a, Quaternion b )
		{
			return new Quaternion(
				a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
				a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
				a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
				a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z );
		}

		public static Vector3 operator *( Quaternion q, Vector3 v )
		{
			Vector3 u = new Vector3( q.x, q.y, q.z );
			Vector3 t = Vector3.Cross( u, v ) * 2f;
			return v + t * q.w + Vector3.Cross( u, t );
		}

		public override string ToString()
		{
			return string.Format( CultureInfo.InvariantCulture, "({0:F1}, {1:F1}, {2:F1}, {3:F1})", x, y, z, w );
		}
	}

	/// <summary>A 4x4 matrix (mRC: row R, column C); GUI.matrix uses it on GUI points.</summary>
	public struct Matrix4x4
	{
		internal float m00, m01, m02, m03;
		internal float m10, m11, m12, m13;
		internal float m20, m21, m22, m23;
		internal float m30, m31, m32, m33;

		private float[] ToArray()
		{
			return new float[] { m00, m01, m02, m03, m10, m11, m12, m13, m20, m21, m22, m23, m30, m31, m32, m33 };
		}

		private static Matrix4x4 FromArray( float[] a )
		{
			return new Matrix4x4
			{
				m00 = a[0], m01 = a[1], m02 = a[2], m03 = a[3], m10 = a[4], m11 = a[5], m12 = a[6], m13 = a[7],
				m20 = a[8], m21 = a[9], m22 = a[10], m23 = a[11], m30 = a[12], m31 = a[13], m32 = a[14], m33 = a[15]
			};
		}

		internal static Matrix4x4 identity { get { return new Matrix4x4 { m00 = 1f, m11 = 1f, m22 = 1f, m33 = 1f }; } }

		/// <summary>Translation, then rotation, then scale applied to a point: T * R * S.</summary>
		public static Matrix4x4 TRS( Vector3 pos, Quaternion q, Vector3 s )
		{
			Vector3 cx = q * new Vector3( s.x, 0f, 0f );
			Vector3 cy = q * new Vector3( 0f, s.y, 0f );
			Vector3 cz = q * new Vector3( 0f, 0f, s.z );
			return new Matrix4x4
			{
				m00 = cx.x, m10 = cx.y, m20 = cx.z,
				m01 = cy.x, m11 = cy.y, m21 = cy.z,
				m02 = cz.x, m12 = cz.y, m22 = cz.z,
				m03 = pos.x, m13 = pos.y, m23 = pos.z, m33 = 1f
			};
		}

		public static Matrix4x4 operator *( Matrix4x4 a, Matrix4x4 b )
		{
			float[] x = a.ToArray();
			float[] y = b.ToArray();
			float[] r = new float[16];
			for( int i = 0; i < 4; i++ )
				for( int j = 0; j < 4; j++ )
					for( int k = 0; k < 4; k++ )
						r[i * 4 + j] += x[i * 4 + k] * y[k * 4 + j];
			return FromArray( r );
		}

		internal Vector3 MultiplyPoint3x4( Vector3 p )
		{
			return new Vector3(
				m00 * p.x + m01 * p.y + m02 * p.z + m03,
				m10 * p.x + m11 * p.y + m12 * p.z + m13,
				m20 * p.x + m21 * p.y + m22 * p.z + m23 );
		}

	}

	public struct Color
	{
		public float r;
		public float g;
		public float b;
		public float a;

		public Color( float r, float g, float b, float a )
		{
			this.r = r;
			this.g = g;
			this.b = b;
			this.a = a;
		}

		public static Color white { get { return new Color( 1f, 1f, 1f, 1f ); } }
		public static Color black { get { return new Color( 0f, 0f, 0f, 1f ); } }
		public static Color red { get { return new Color( 1f, 0f, 0f, 1f ); } }
		public static Color green { get { return new Color( 0f, 1f, 0f, 1f ); } }

		public override string ToString()
		{
			return string.Format( CultureInfo.InvariantCulture, "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a );
		}
	}

	public struct Rect
	{
		public float x;
		public float y;
		public float width;
		public float height;

		public Rect( float x, float y, float width, float height )
		{
			this.x = x;
			this.y = y;
			this.width = width;
			this.height = height;
		}

		private float xMin { get { return x; } }
		private float yMin { get { return y; } }
		private float xMax { get { return x + width; } }
		private float yMax { get { return y + height; } }

		internal bool Contains( Vector2 point )
		{
			return point.x >= xMin && point.x < xMax && point.y >= yMin && point.y < yMax;
		}

		public bool Contains( Vector3 point )
		{
			return Contains( new Vector2( point.x, point.y ) );
		}

		public override string ToString()
		{
			return string.Format( CultureInfo.InvariantCulture, "(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", x, y, width, height );
		}
	}

	public static class Mathf
	{
		public const float PI = (float)Math.PI;
		internal const float Deg2Rad = (float)( Math.PI / 180.0 );
		internal const float Rad2Deg = (float)( 180.0 / Math.PI );

		public static float Sin( float f ) { return (float)Math.Sin( f ); }
		internal static float Tan( float f ) { return (float)Math.Tan( f ); }
		public static int Max( int a, int b ) { return a > b ? a : b; }

		internal static float Clamp( float value, float min, float max )
		{
			return value < min ? min : ( value > max ? max : value );
		}

		public static float Clamp01( float value )
		{
			return Clamp( value, 0f, 1f );
		}

		/// <summary>t is clamped to 0..1.</summary>
		public static float Lerp( float a, float b, float t )
		{
			return a + ( b - a ) * Clamp01( t );
		}
	}

	/// <summary>Random numbers from one System.Random.</summary>
	public static class Random
	{
		private static System.Random rng = new System.Random();

		/// <summary>min inclusive, max exclusive (min when max &lt;= min).</summary>
		public static int Range( int min, int max )
		{
			return max <= min ? min : rng.Next( min, max );
		}
	}
}
