// Engine stand-in: the object model (objects, game objects, components, transforms) (replaces the game engine's API; no rendering or simulation).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>Base of everything the engine owns. A destroyed object compares equal to null and is false.</summary>
	public class Object
	{
		private string objectName = "";
		internal bool destroyed;
		internal bool keepOnLoad;

		public virtual string name
		{
			get { return objectName; }
			set { objectName = value; }
		}

		internal virtual bool IsAlive { get { return !destroyed; } }

		private static bool IsNull( Object o )
		{
			return ReferenceEquals( o, null ) || !o.IsAlive;
		}

		public static implicit operator bool( Object o )
		{
			return !IsNull( o );
		}

		public static bool operator ==( Object a, Object b )
		{
			bool an = IsNull( a );
			bool bn = IsNull( b );
			if( an || bn )
				return an && bn;
			return ReferenceEquals( a, b );
		}

		public static bool operator !=( Object a, Object b )
		{
			return !( a == b );
		}

		public override bool Equals( object other )
		{
			if( other != null && !( other is Object ) )
				return false;
			return this == (Object)other;
		}

		internal Object ShallowCopy()
		{
			return (Object)MemberwiseClone();
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		public override string ToString()
		{
			return name + " (" + GetType().FullName + ")";
		}

		/// <summary>Destroys the object at the end of the frame (or once t seconds of game time have passed).</summary>
		public static void Destroy( Object obj )
		{
			Destroy( obj, 0f );
		}

		public static void Destroy( Object obj, float t )
		{
			if( ReferenceEquals( obj, null ) )
				return;
			Lifecycle.QueueDestroy( obj, t );
		}

		public static void DestroyImmediate( Object obj )
		{
			if( ReferenceEquals( obj, null ) )
				return;
			Lifecycle.DestroyNow( obj );
		}

		/// <summary>Keeps the object's root game object alive across Application.LoadLevel.</summary>
		public static void DontDestroyOnLoad( Object target )
		{
			GameObject go = target is Component ? ( (Component)target ).gameObject : target as GameObject;
			if( !ReferenceEquals( go, null ) )
				go.transform.root.gameObject.keepOnLoad = true;
		}

		public static Object Instantiate( Object original, Vector3 position, Quaternion rotation )
		{
			return Lifecycle.Clone( original, position, rotation );
		}

		/// <summary>The first live component (or game object) of that type on an active object, or null.</summary>
		public static Object FindObjectOfType( Type type )
		{
			Object[] all = FindObjectsOfType( type );
			return all.Length > 0 ? all[0] : null;
		}

		/// <summary>The array's element type is the asked type, so the result can be cast to T[].</summary>
		public static Object[] FindObjectsOfType( Type type )
		{
			List<Object> found = new List<Object>();
			foreach( GameObject go in Lifecycle.Snapshot() )
			{
				if( !go.activeInHierarchy )
					continue;
				if( type.IsInstanceOfType( go ) )
					found.Add( go );
				foreach( Component c in go.ComponentList() )
				{
					if( c.IsAlive && type.IsInstanceOfType( c ) )
						found.Add( c );
				}
			}
			Type element = typeof( Object ).IsAssignableFrom( type ) ? type : typeof( Object );
			Array result = Array.CreateInstance( element, found.Count );
			for( int i = 0; i < found.Count; i++ )
				result.SetValue( found[i], i );
			return (Object[])result;
		}

	}

	public enum SendMessageOptions
	{
		DontRequireReceiver
	}

	/// <summary>An object of the scene: a name, a tag, an active flag, a transform and components.</summary>
	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool activeSelfFlag = true;
		private Transform transformComponent;

		public string tag = "Untagged";

		public GameObject() : this( "New Game Object" )
		{
		}

		public GameObject( string name )
		{
			this.name = name;
			transformComponent = new Transform();
			transformComponent.owner = this;
			transformComponent.awoken = true;
			components.Add( transformComponent );
			Lifecycle.Register( this );
		}

		public Transform transform { get { return transformComponent; } }

		public bool activeInHierarchy
		{
			get
			{
				for( Transform t = transformComponent; t != null; t = t.parentTransform )
				{
					if( !t.owner.activeSelfFlag )
						return false;
				}
				return true;
			}
		}

		/// <summary>Components of an object that becomes active for the first time get their Awake now.</summary>
		public void SetActive( bool value )
		{
			activeSelfFlag = value;
			if( value && activeInHierarchy && !destroyed )
				Lifecycle.AwakeHierarchy( this );
		}

		internal List<Component> ComponentList()
		{
			return new List<Component>( components );
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent( typeof( T ) );
		}

		private Component AddComponent( Type componentType )
		{
			return Lifecycle.AddComponent( this, componentType, null );
		}

		public T GetComponent<T>()
		{
			Component c = GetComponent( typeof( T ) );
			return c == null ? default( T ) : (T)(object)c;
		}

		internal Component GetComponent( Type type )
		{
			foreach( Component c in components )
			{
				if( !c.destroyed && type.IsInstanceOfType( c ) )
					return c;
			}
			return null;
		}

		public T[] GetComponents<T>()
		{
			List<T> list = new List<T>();
			foreach( Component c in components )
			{
				if( !c.destroyed && c is T )
					list.Add( (T)(object)c );
			}
			return list.ToArray();
		}

		/// <summary>This object first, then its active descendants depth first.</summary>
		public T GetComponentInChildren<T>()
		{
			T[] all = GetComponentsInChildren<T>();
			return all.Length > 0 ? all[0] : default( T );
		}

		private T[] GetComponentsInChildren<T>()
		{
			List<T> list = new List<T>();
			CollectInChildren( this, list );
			return list.ToArray();
		}

		private static void CollectInChildren<T>( GameObject go, List<T> list )
		{
			if( !go.activeInHierarchy )
				return;
			list.AddRange( go.GetComponents<T>() );
			foreach( Transform child in go.transform.ChildList() )
				CollectInChildren( child.gameObject, list );
		}

		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
		public HingeJoint hingeJoint { get { return GetComponent<HingeJoint>(); } }

		/// <summary>Calls the method of that name, whatever its access, on every script of this object.</summary>
		public void SendMessage( string methodName, object value, SendMessageOptions options )
		{
			Lifecycle.SendMessage( this, methodName, true, value );
		}

		public void SendMessage( string methodName, SendMessageOptions options )
		{
			Lifecycle.SendMessage( this, methodName, false, null );
		}

		/// <summary>The first active game object with that name, or null.</summary>
		public static GameObject Find( string name )
		{
			foreach( GameObject go in Lifecycle.Snapshot() )
			{
				if( go.name == name && go.activeInHierarchy )
					return go;
			}
			return null;
		}

		public static GameObject[] FindGameObjectsWithTag( string tag )
		{
			List<GameObject> list = new List<GameObject>();
			foreach( GameObject go in Lifecycle.Snapshot() )
			{
				if( go.tag == tag && go.activeInHierarchy )
					list.Add( go );
			}
			return list.ToArray();
		}

	}

	/// <summary>Something attached to a game object.</summary>
	public class Component : Object
	{
		internal GameObject owner;
		internal bool awoken;
		internal bool started;
		internal int guiDepth;

		internal override bool IsAlive { get { return !destroyed && owner != null && !owner.destroyed; } }

		public override string name
		{
			get { return owner != null ? owner.name : base.name; }
			set
			{
				if( owner != null )
					owner.name = value;
				else
					base.name = value;
			}
		}

		public GameObject gameObject { get { return owner; } }

		public Transform transform { get { return owner != null ? owner.transform : null; } }

		public string tag
		{
			get { return owner.tag; }
			set { owner.tag = value; }
		}

		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }

		public T GetComponent<T>()
		{
			return owner == null ? default( T ) : owner.GetComponent<T>();
		}

		/// <summary>Called on the copy after Instantiate copied the fields, to unshare mutable data.</summary>
		internal virtual void AfterClone()
		{
		}
	}

	/// <summary>Base of the scripts. Messages (Awake, Start, Update, ...) are found by name whatever their access.</summary>
	public class MonoBehaviour : Component
	{
		/// <summary>Runs the routine up to its first yield now, then on from frame to frame.</summary>
		public Coroutine StartCoroutine( IEnumerator routine )
		{
			return Lifecycle.StartCoroutine( this, routine );
		}

		/// <summary>Calls the method of that name after time seconds of game time.</summary>
		public void Invoke( string methodName, float time )
		{
			Lifecycle.AddInvoke( this, methodName, time );
		}
	}

	/// <summary>Position, rotation and scale, relative to the parent; the world values are composed through the parents.</summary>
	public sealed class Transform : Component
	{
		internal Transform parentTransform;
		private readonly List<Transform> children = new List<Transform>();
		private Vector3 localPos = Vector3.zero;
		private Quaternion localRot = Quaternion.identity;
		private Vector3 localScl = Vector3.one;

		internal Transform()
		{
		}

		internal List<Transform> ChildList()
		{
			return new List<Transform>( children );
		}

		public Vector3 localPosition
		{
			get { return localPos; }
			set { localPos = value; }
		}

		internal Quaternion localRotation
		{
			get { return localRot; }
			set { localRot = value; }
		}

		internal Vector3 localScale
		{
			get { return localScl; }
			set { localScl = value; }
		}

		public Vector3 position
		{
			get { return parentTransform == null ? localPos : parentTransform.TransformPoint( localPos ); }
			set { localPos = parentTransform == null ? value : parentTransform.InverseTransformPoint( value ); }
		}

		public Quaternion rotation
		{
			get { return parentTransform == null ? localRot : parentTransform.rotation * localRot; }
			set { localRot = parentTransform == null ? value : Quaternion.Inverse( parentTransform.rotation ) * value; }
		}

		public Vector3 eulerAngles
		{
			get { return rotation.eulerAngles; }
			set { rotation = Quaternion.Euler( value ); }
		}

		/// <summary>Setting the parent keeps the world position and rotation.</summary>
		public Transform parent
		{
			get { return parentTransform; }
			set { SetParent( value, true ); }
		}

		public void SetParent( Transform newParent, bool worldPositionStays )
		{
			for( Transform t = newParent; t != null; t = t.parentTransform )
			{
				if( ReferenceEquals( t, this ) )
					return;
			}
			Vector3 pos = position;
			Quaternion rot = rotation;
			if( parentTransform != null )
				parentTransform.children.Remove( this );
			parentTransform = ReferenceEquals( newParent, null ) ? null : newParent;
			if( parentTransform != null )
				parentTransform.children.Add( this );
			if( worldPositionStays )
			{
				position = pos;
				rotation = rot;
			}
		}

		internal Transform root
		{
			get
			{
				Transform t = this;
				while( t.parentTransform != null )
					t = t.parentTransform;
				return t;
			}
		}

		private Vector3 TransformPoint( Vector3 point )
		{
			Vector3 p = localPos + localRot * Vector3.Scale( localScl, point );
			return parentTransform == null ? p : parentTransform.TransformPoint( p );
		}

		private Vector3 InverseTransformPoint( Vector3 point )
		{
			Vector3 p = parentTransform == null ? point : parentTransform.InverseTransformPoint( point );
			p = Quaternion.Inverse( localRot ) * ( p - localPos );
			return new Vector3( Div( p.x, localScl.x ), Div( p.y, localScl.y ), Div( p.z, localScl.z ) );
		}

		private static float Div( float a, float b )
		{
			return b == 0f ? 0f : a / b;
		}

		public Vector3 InverseTransformDirection( Vector3 direction )
		{
			return Quaternion.Inverse( rotation ) * direction;
		}

		/// <summary>Rotates by Euler angles about the object's own axes.</summary>
		public void Rotate( Vector3 eulerAngles )
		{
			localRot = localRot * Quaternion.Euler( eulerAngles );
		}

		public void LookAt( Transform target )
		{
			LookAt( target.position );
		}

		private void LookAt( Vector3 worldPosition )
		{
			Vector3 dir = worldPosition - position;
			if( dir.sqrMagnitude > 0f )
				rotation = Quaternion.LookRotation( dir, Vector3.up );
		}
	}

	/// <summary>Adds the required component types (before the component itself) when the component is added.</summary>
	[AttributeUsage( AttributeTargets.Class, AllowMultiple = true, Inherited = true )]
	public sealed class RequireComponent : Attribute
	{
		internal Type m_Type0;
		internal Type m_Type1;
		internal Type m_Type2;

		public RequireComponent( Type requiredComponent, Type requiredComponent2 = null, Type requiredComponent3 = null )
		{
			m_Type0 = requiredComponent;
			m_Type1 = requiredComponent2;
			m_Type2 = requiredComponent3;
		}
	}

	/// <summary>Inert: the field is not shown in the editor.</summary>
	[AttributeUsage( AttributeTargets.Field )]
	public sealed class HideInInspector : Attribute
	{
	}

	/// <summary>Resumes a coroutine once that many seconds of game (scaled) time have passed.</summary>
	public sealed class WaitForSeconds
	{
		internal readonly float seconds;

		public WaitForSeconds( float seconds )
		{
			this.seconds = seconds;
		}
	}

	/// <summary>Resumes a coroutine at the end of the frame, after OnGUI.</summary>
	public sealed class WaitForEndOfFrame
	{
	}

	/// <summary>A running coroutine.</summary>
	public sealed class Coroutine
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal bool done;
		internal int waitKind;            // 0 next frame, 1 seconds, 2 end of frame
		internal float resumeTime;
		internal int resumeFrame;
	}
}
