// Engine stand-in: assets, cameras, audio, lights, particles and line renderers as plain data (replaces the game engine's API; no rendering or simulation).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
	}

	/// <summary>An image of a size and a name (a blank placeholder is just a named Texture2D).</summary>
	public class Texture2D : Texture
	{
		public Texture2D( int width, int height )
		{
			this.width = width;
			this.height = height;
		}
	}

	public class Font : Object
	{
		public Font( string name )
		{
			this.name = name;
		}
	}

	public class AudioClip : Object
	{
	}

	/// <summary>Data only: Play and PlayOneShot do nothing.</summary>
	public class AudioSource : Component
	{
		public AudioClip clip;
		public float volume = 1f;
		public float pitch = 1f;

		public void Play()
		{
		}

		public void PlayOneShot( AudioClip clip )
		{
			PlayOneShot( clip, 1f );
		}

		public void PlayOneShot( AudioClip clip, float volumeScale )
		{
		}
	}

	public class Light : Component
	{
		public Color color = Color.white;
	}

	/// <summary>Data only: Emit does nothing.</summary>
	public class ParticleSystem : Component
	{
		public void Emit( int count )
		{
		}
	}

	/// <summary>Data only: keeps the vertices it is given.</summary>
	public class LineRenderer : Component
	{
		private Vector3[] positions = new Vector3[0];

		public int vertexCount { get { return positions.Length; } }

		public void SetVertexCount( int count )
		{
			Vector3[] next = new Vector3[Math.Max( 0, count )];
			Array.Copy( positions, next, Math.Min( positions.Length, next.Length ) );
			positions = next;
		}

		public void SetPosition( int index, Vector3 position )
		{
			if( index < 0 || index >= positions.Length )
			{
				Debug.LogError( "LineRenderer.SetPosition index out of bounds!" );
				return;
			}
			positions[index] = position;
		}

		public void SetWidth( float start, float end )
		{
		}

		internal override void AfterClone()
		{
			positions = (Vector3[])positions.Clone();
		}
	}

	/// <summary>
	/// A pinhole camera for WorldToScreenPoint/ScreenToWorldPoint (screen pixels, y upward, z the
	/// distance in front). Camera.main is the first camera tagged "MainCamera" on an active object.
	/// </summary>
	public class Camera : Component
	{
		private float fieldOfView = 60f;
		public Rect pixelRect = new Rect( 0f, 0f, Screen.width, Screen.height );

		public int pixelWidth { get { return (int)pixelRect.width; } }
		public int pixelHeight { get { return (int)pixelRect.height; } }

		public float GetScreenWidth()
		{
			return Screen.width;
		}

		public float GetScreenHeight()
		{
			return Screen.height;
		}

		public static Camera[] allCameras
		{
			get
			{
				List<Camera> list = new List<Camera>();
				foreach( GameObject go in Lifecycle.Snapshot() )
				{
					if( !go.activeInHierarchy )
						continue;
					foreach( Camera c in go.GetComponents<Camera>() )
						list.Add( c );
				}
				return list.ToArray();
			}
		}

		public static Camera main
		{
			get
			{
				foreach( Camera c in allCameras )
				{
					if( c.gameObject.tag == "MainCamera" )
						return c;
				}
				return null;
			}
		}

		/// <summary>Old name of main.</summary>
		public static Camera mainCamera { get { return main; } }

		/// <summary>Here the same as main (nothing renders).</summary>
		public static Camera current { get { return main; } }

		private float Focal { get { return pixelRect.height * 0.5f / Mathf.Tan( fieldOfView * 0.5f * Mathf.Deg2Rad ); } }

		public Vector3 WorldToScreenPoint( Vector3 position )
		{
			Vector3 c = Quaternion.Inverse( transform.rotation ) * ( position - transform.position );
			float z = Math.Abs( c.z ) < 1e-6f ? 1e-6f : c.z;
			return new Vector3(
				pixelRect.x + pixelRect.width * 0.5f + c.x / z * Focal,
				pixelRect.y + pixelRect.height * 0.5f + c.y / z * Focal,
				c.z );
		}

		public Vector3 ScreenToWorldPoint( Vector3 position )
		{
			float cx = ( position.x - pixelRect.x - pixelRect.width * 0.5f ) * position.z / Focal;
			float cy = ( position.y - pixelRect.y - pixelRect.height * 0.5f ) * position.z / Focal;
			return transform.position + transform.rotation * new Vector3( cx, cy, position.z );
		}
	}
}
