// Engine stand-in: the frame loop, script messages, coroutines and the driver API (replaces the game engine's API; no rendering or simulation).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// Drives the stand-in engine: runs frames, feeds input, delivers collisions, and shows what the
	/// last frame drew and logged. Stand-in only: the real engine has no such class.
	/// </summary>
	public static class EngineDriver
	{
		/// <summary>Game time one frame advances (before Time.timeScale).</summary>
		public const float FrameStep = 1f / 60f;

		/// <summary>Builds a level for Application.LoadLevel: (index, null) for LoadLevel(int), (-1, name) for LoadLevel(string).</summary>
		public static Action<int, string> SceneBuilder;

		/// <summary>Whether Debug.Log lines are also printed on stdout.</summary>
		public static bool EchoLog = true;

		internal static readonly object frameLock = new object();
		private static readonly object logLock = new object();
		private static readonly List<string> log = new List<string>();
		private static IReadOnlyList<DrawnItem> lastDraws = new List<DrawnItem>();

		/// <summary>
		/// One frame: time step, input edges, Start of new scripts, FixedUpdate (when timeScale &gt; 0),
		/// queued collisions and triggers, Update, due Invokes, coroutines, LateUpdate, OnGUI (recorded),
		/// end-of-frame coroutines, due destructions, a pending LoadLevel. Lock-protected.
		/// </summary>
		public static void RunFrame()
		{
			lock( frameLock )
				Lifecycle.Frame();
		}

		public static void RunFrames( int n )
		{
			for( int i = 0; i < n; i++ )
				RunFrame();
		}

		/// <summary>Sends OnApplicationQuit to every script of every active object.</summary>
		public static void Quit()
		{
			lock( frameLock )
				Lifecycle.Quit();
		}

		/// <summary>Destroys every object (kept ones too), drops coroutines, invokes, input, clicks, queued collisions, draws and the log. Time goes on.</summary>
		public static void Reset()
		{
			lock( frameLock )
			{
				Lifecycle.Reset();
				Input.ResetState();
				lastDraws = new List<DrawnItem>();
				ClearLog();
			}
		}

		/// <summary>Holds (true) or releases (false) a key; GetKeyDown/Up hold in the next frame.</summary>
		public static void SetKey( KeyCode key, bool down )
		{
			lock( frameLock )
				Input.SetKey( key, down, false );
		}

		/// <summary>The key is down in the next frame (GetKeyDown) and released after it (GetKeyUp in the frame after).</summary>
		public static void PressKey( KeyCode key )
		{
			lock( frameLock )
				Input.SetKey( key, true, true );
		}

		/// <summary>Mouse button 0 left, 1 right, 2 middle.</summary>
		public static void SetMouseButton( int button, bool down )
		{
			lock( frameLock )
				Input.SetMouse( button, down );
		}

		/// <summary>The value Input.GetAxis returns for that axis until set again.</summary>
		public static void SetAxis( string name, float value )
		{
			lock( frameLock )
				Input.SetAxis( name, value );
		}

		/// <summary>
		/// A click at GUI point (x, y) (pixels, y downward from the top): in the next frame the first
		/// GUI.Button whose absolute rect holds it returns true.
		/// </summary>
		public static void Click( float x, float y )
		{
			lock( frameLock )
				GUI.pendingClick = new Vector2( x, y );
		}

		/// <summary>Next frame: OnCollisionEnter to a's scripts with a Collision describing b, relative speed 'speed'.</summary>
		public static void Collide( GameObject a, GameObject b, float speed )
		{
			Lifecycle.QueuePhysics( 0, a, b, speed );
		}

		/// <summary>Next frame: OnCollisionStay to a's scripts with a Collision describing b.</summary>
		public static void Stay( GameObject a, GameObject b )
		{
			Lifecycle.QueuePhysics( 1, a, b, 0f );
		}

		/// <summary>Next frame: OnCollisionExit to a's scripts with a Collision describing b.</summary>
		public static void Exit( GameObject a, GameObject b )
		{
			Lifecycle.QueuePhysics( 2, a, b, 0f );
		}

		/// <summary>Next frame: OnTriggerEnter to a's scripts with b's Collider (a bare one if b has none).</summary>
		public static void Trigger( GameObject a, GameObject b )
		{
			Lifecycle.QueuePhysics( 3, a, b, 0f );
		}

		/// <summary>What the last frame's OnGUI calls drew, in call order.</summary>
		public static IReadOnlyList<DrawnItem> LastFrameDraws
		{
			get { return lastDraws; }
			internal set { lastDraws = value; }
		}

		/// <summary>The non-empty texts the last frame drew (labels, boxes, buttons, fields, text areas), one per item.</summary>
		public static List<string> LastFrameText()
		{
			List<string> lines = new List<string>();
			foreach( DrawnItem d in lastDraws )
			{
				if( !string.IsNullOrEmpty( d.Text ) )
					lines.Add( d.Text );
			}
			return lines;
		}

		/// <summary>A copy of every logged line so far (Debug.Log*, Application.OpenURL/ExternalCall).</summary>
		public static List<string> Log
		{
			get
			{
				lock( logLock )
					return new List<string>( log );
			}
		}

		public static void ClearLog()
		{
			lock( logLock )
				log.Clear();
		}

		/// <summary>Every live game object, active or not.</summary>
		public static List<GameObject> AllObjects { get { return Lifecycle.Snapshot(); } }

		/// <summary>
		/// Adds a component and runs setup on it before its Awake, as a scene file's inspector values
		/// are in place before Awake. (Or build the object inactive and SetActive(true) it when done.)
		/// </summary>
		public static T AddComponent<T>( GameObject go, Action<T> setup ) where T : Component
		{
			lock( frameLock )
				return (T)Lifecycle.AddComponent( go, typeof( T ), c => setup( (T)c ) );
		}

		internal static void Write( string line )
		{
			lock( logLock )
				log.Add( line );
			if( EchoLog )
				Console.Out.WriteLine( line );
		}
	}

	/// <summary>The scene list, the frame phases, script messages, coroutines, invokes and destruction.</summary>
	internal static class Lifecycle
	{
		private class PendingInvoke
		{
			public MonoBehaviour owner;
			public string method;
			public double due;
		}

		private class PendingDestroy
		{
			public Object target;
			public double due;
		}

		private class PhysicsEvent
		{
			public int kind;
			public GameObject a;
			public GameObject b;
			public float speed;
		}

		private static readonly object sceneLock = new object();
		private static readonly List<GameObject> scene = new List<GameObject>();
		private static readonly List<Coroutine> coroutines = new List<Coroutine>();
		private static readonly List<PendingInvoke> invokes = new List<PendingInvoke>();
		private static readonly List<PendingDestroy> destroys = new List<PendingDestroy>();
		private static readonly List<PhysicsEvent> physics = new List<PhysicsEvent>();
		private static readonly Dictionary<string, MethodInfo[]> methodCache = new Dictionary<string, MethodInfo[]>();
		private static bool inFrame;
		private static bool inEndOfFrame;
		private static bool levelPending;
		private static int levelIndex;
		private static string levelName;

		internal static void Register( GameObject go )
		{
			lock( sceneLock )
				scene.Add( go );
		}

		internal static List<GameObject> Snapshot()
		{
			lock( sceneLock )
				return new List<GameObject>( scene );
		}

		// ---------------------------------------------------------------- frame

		internal static void Frame()
		{
			inFrame = true;
			try
			{
				Time.Advance();
				Input.BeginFrame();
				GUI.BeginFrame();

				RunStarts();
				// FixedUpdate runs at most once per frame in this stub, whatever the frame step;
				// Unity runs it zero or more times per frame at its own fixed timestep.
				if( Time.timeScale > 0f )
					Broadcast( "FixedUpdate" );
				// Queued collisions and triggers are delivered even when Time.timeScale is 0,
				// unlike Unity, whose physics stops at a time scale of 0, so it sends no collision
				// messages then.
				DeliverPhysics();
				Broadcast( "Update" );
				RunInvokes();
				RunCoroutines();
				Broadcast( "LateUpdate" );
				RunGUI();

				inEndOfFrame = true;
				RunCoroutines();
				inEndOfFrame = false;

				RunDestroys();
				if( levelPending )
					DoLoadLevel();
				Input.EndFrame();
			}
			finally
			{
				inFrame = false;
				inEndOfFrame = false;
			}
		}

		private static List<MonoBehaviour> LiveScripts( bool onlyStarted )
		{
			List<MonoBehaviour> list = new List<MonoBehaviour>();
			foreach( GameObject go in Snapshot() )
			{
				if( go.destroyed || !go.activeInHierarchy )
					continue;
				foreach( Component c in go.ComponentList() )
				{
					MonoBehaviour mb = c as MonoBehaviour;
					if( mb != null && mb.IsAlive && mb.awoken && ( !onlyStarted || mb.started ) )
						list.Add( mb );
				}
			}
			return list;
		}

		private static bool Runnable( MonoBehaviour mb )
		{
			return mb.IsAlive && mb.gameObject.activeInHierarchy;
		}

		private static void RunStarts()
		{
			for( int pass = 0; pass < 16; pass++ )
			{
				List<MonoBehaviour> fresh = LiveScripts( false ).Where( m => !m.started ).ToList();
				if( fresh.Count == 0 )
					return;
				foreach( MonoBehaviour mb in fresh )
				{
					if( mb.started || !Runnable( mb ) )
						continue;
					mb.started = true;
					object result;
					if( CallMessage( mb, "Start", false, null, out result ) && result is IEnumerator )
						StartCoroutine( mb, (IEnumerator)result );
				}
			}
		}

		private static void Broadcast( string message )
		{
			foreach( MonoBehaviour mb in LiveScripts( true ) )
			{
				if( Runnable( mb ) && HasMethod( mb.GetType(), message ) )
					CallMessage( mb, message, false, null, out _ );
			}
		}

		private static void RunGUI()
		{
			// OnGUI is called once per frame in this stub, unlike Unity, which calls it once per
			// GUI event (layout, repaint, input). Scripts are sorted by the GUI.depth each one
			// left in its previous OnGUI call, so a depth change takes effect one frame later.
			List<MonoBehaviour> scripts = LiveScripts( true ).Where( m => HasMethod( m.GetType(), "OnGUI" ) ).OrderBy( m => m.guiDepth ).ToList();
			foreach( MonoBehaviour mb in scripts )
			{
				if( !Runnable( mb ) )
					continue;
				GUI.BeginCall();
				CallMessage( mb, "OnGUI", false, null, out _ );
				mb.guiDepth = GUI.depth;
			}
			EngineDriver.LastFrameDraws = GUI.EndFrame();
		}

		internal static void Quit()
		{
			foreach( MonoBehaviour mb in LiveScripts( false ) )
				CallMessage( mb, "OnApplicationQuit", false, null, out _ );
		}

		internal static void Reset()
		{
			foreach( GameObject go in Snapshot() )
			{
				if( go.transform.parent == null )
					DestroyNow( go );
			}
			foreach( GameObject go in Snapshot() )
				DestroyNow( go );
			lock( sceneLock )
			{
				coroutines.Clear();
				invokes.Clear();
				destroys.Clear();
				physics.Clear();
				levelPending = false;
			}
			GUI.pendingClick = null;
		}

		// ---------------------------------------------------------------- messages

		private static MethodInfo[] Methods( Type type, string name )
		{
			string key = type.AssemblyQualifiedName + ":" + name;
			lock( methodCache )
			{
				MethodInfo[] found;
				if( methodCache.TryGetValue( key, out found ) )
					return found;
				List<MethodInfo> list = new List<MethodInfo>();
				for( Type t = type; t != null && t != typeof( MonoBehaviour ) && t != typeof( object ); t = t.BaseType )
				{
					foreach( MethodInfo m in t.GetMethods( BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly ) )
					{
						if( m.Name == name && !m.IsGenericMethodDefinition )
							list.Add( m );
					}
				}
				found = list.ToArray();
				methodCache[key] = found;
				return found;
			}
		}

		internal static bool HasMethod( Type type, string name )
		{
			return Methods( type, name ).Length > 0;
		}

		private static bool TryArgument( Type parameterType, object value, out object converted )
		{
			converted = value;
			if( value == null )
				return !parameterType.IsValueType || Nullable.GetUnderlyingType( parameterType ) != null;
			if( parameterType.IsInstanceOfType( value ) )
				return true;
			if( value is IConvertible && ( parameterType.IsPrimitive || parameterType == typeof( string ) ) )
			{
				try
				{
					converted = Convert.ChangeType( value, parameterType, System.Globalization.CultureInfo.InvariantCulture );
					return true;
				}
				catch( Exception )
				{
				}
			}
			return false;
		}

		/// <summary>Calls the named method (any access, base classes too); false when it has none that fits. Exceptions are logged.</summary>
		internal static bool CallMessage( Component target, string name, bool hasArg, object arg, out object result )
		{
			result = null;
			MethodInfo chosen = null;
			object[] args = null;
			foreach( MethodInfo m in Methods( target.GetType(), name ) )
			{
				ParameterInfo[] ps = m.GetParameters();
				object converted;
				if( hasArg && ps.Length == 1 && TryArgument( ps[0].ParameterType, arg, out converted ) )
				{
					chosen = m;
					args = new object[] { converted };
					break;
				}
				if( ps.Length == 0 && chosen == null )
				{
					chosen = m;
					args = new object[0];
					if( !hasArg )
						break;
				}
			}
			if( chosen == null )
				return false;
			try
			{
				result = chosen.Invoke( target, args );
			}
			catch( TargetInvocationException e )
			{
				Debug.LogException( e.InnerException ?? e );
			}
			catch( Exception e )
			{
				Debug.LogException( e );
			}
			return true;
		}

		internal static void SendMessage( GameObject go, string name, bool hasArg, object arg )
		{
			if( !go.destroyed && go.activeInHierarchy )
			{
				foreach( Component c in go.ComponentList() )
				{
					if( c is MonoBehaviour && c.IsAlive )
						CallMessage( c, name, hasArg, arg, out _ );
				}
			}
		}

		// ---------------------------------------------------------------- components

		internal static Component AddComponent( GameObject go, Type type, Action<Component> setup )
		{
			if( !typeof( Component ).IsAssignableFrom( type ) || type.IsAbstract )
				throw new ArgumentException( "AddComponent: " + type + " is not a component type" );
			if( type == typeof( Transform ) )
				return go.transform;
			foreach( RequireComponent rc in type.GetCustomAttributes( typeof( RequireComponent ), true ) )
			{
				foreach( Type required in new Type[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 } )
				{
					if( required != null && go.GetComponent( required ) == null )
						AddComponent( go, required, null );
				}
			}
			Component c = Create( go, type );
			if( go.destroyed )
			{
				c.destroyed = true;
				return c;
			}
			if( setup != null )
				setup( c );
			if( go.activeInHierarchy )
				Awaken( c );
			return c;
		}

		private static Component Create( GameObject go, Type type )
		{
			Component c = (Component)Activator.CreateInstance( type, true );
			c.owner = go;
			go.components.Add( c );
			return c;
		}

		private static void Awaken( Component c )
		{
			if( c.awoken || !c.IsAlive )
				return;
			c.awoken = true;
			if( c is MonoBehaviour )
				CallMessage( c, "Awake", false, null, out _ );
		}

		internal static void AwakeHierarchy( GameObject go )
		{
			if( go.destroyed || !go.activeSelfFlag )
				return;
			foreach( Component c in go.ComponentList() )
				Awaken( c );
			foreach( Transform child in go.transform.ChildList() )
				AwakeHierarchy( child.gameObject );
		}

		// ---------------------------------------------------------------- instantiate

		internal static Object Clone( Object original, Vector3 position, Quaternion rotation )
		{
			if( original == null )
				throw new ArgumentException( "The Object you want to instantiate is null." );
			GameObject source = original as GameObject;
			if( source == null && original is Component )
				source = ( (Component)original ).gameObject;
			if( source == null )
			{
				Object copy = original.ShallowCopy();
				copy.destroyed = false;
				copy.keepOnLoad = false;
				copy.name = original.name + "(Clone)";
				return copy;
			}

			Dictionary<Object, Object> map = new Dictionary<Object, Object>( ReferenceEqualityComparer.Instance );
			List<Component[]> pairs = new List<Component[]>();
			GameObject root = CopyHierarchy( source, null, map, pairs );
			root.name = source.name + "(Clone)";
			foreach( Component[] pair in pairs )
			{
				if( pair[0] is Transform )
					continue;
				// Every instance field is copied, private and non-serialized ones included, and a
				// reference to a plain object such as a list is shared with the original. Unity's
				// Instantiate copies only serialized fields and gives the clone its own copies of
				// serialized lists and classes.
				for( Type t = pair[0].GetType(); t != null && t != typeof( Component ); t = t.BaseType )
				{
					foreach( FieldInfo f in t.GetFields( BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly ) )
					{
						object v = f.GetValue( pair[0] );
						Object mapped;
						if( v is Object && map.TryGetValue( (Object)v, out mapped ) )
							v = mapped;
						f.SetValue( pair[1], v );
					}
				}
				pair[1].AfterClone();
			}
			root.transform.position = position;
			root.transform.rotation = rotation;
			root.activeSelfFlag = source.activeSelfFlag;
			if( root.activeInHierarchy )
				AwakeHierarchy( root );
			Object result;
			map.TryGetValue( original, out result );
			return result;
		}

		private static GameObject CopyHierarchy( GameObject source, Transform parent, Dictionary<Object, Object> map, List<Component[]> pairs )
		{
			GameObject copy = new GameObject( source.name );
			copy.activeSelfFlag = parent == null ? false : source.activeSelfFlag;
			copy.tag = source.tag;
			map[source] = copy;
			if( parent != null )
				copy.transform.SetParent( parent, false );
			copy.transform.localPosition = source.transform.localPosition;
			copy.transform.localRotation = source.transform.localRotation;
			copy.transform.localScale = source.transform.localScale;
			foreach( Component c in source.ComponentList() )
			{
				if( c.destroyed )
					continue;
				Component cc = c is Transform ? copy.transform : Create( copy, c.GetType() );
				map[c] = cc;
				pairs.Add( new Component[] { c, cc } );
			}
			foreach( Transform child in source.transform.ChildList() )
				CopyHierarchy( child.gameObject, copy.transform, map, pairs );
			return copy;
		}

		// ---------------------------------------------------------------- destroy

		internal static void QueueDestroy( Object obj, float delay )
		{
			lock( sceneLock )
				destroys.Add( new PendingDestroy { target = obj, due = Time.timeD + delay } );
		}

		private static void RunDestroys()
		{
			List<PendingDestroy> due;
			lock( sceneLock )
			{
				due = destroys.Where( d => d.due <= Time.timeD ).ToList();
				destroys.RemoveAll( d => d.due <= Time.timeD );
			}
			foreach( PendingDestroy d in due )
				DestroyNow( d.target );
		}

		internal static void DestroyNow( Object obj )
		{
			GameObject go = obj as GameObject;
			Component c = obj as Component;
			if( go != null )
				DestroyGameObject( go );
			else if( c is Transform )
				Debug.LogError( "Can't destroy Transform component of '" + c.name + "'." );
			else if( c != null )
			{
				if( c.destroyed )
					return;
				CallOnDestroy( c );
				c.destroyed = true;
				if( c.owner != null )
					c.owner.components.Remove( c );
			}
			else
				obj.destroyed = true;
		}

		private static void CallOnDestroy( Component c )
		{
			if( c.awoken && c is MonoBehaviour && HasMethod( c.GetType(), "OnDestroy" ) )
				CallMessage( c, "OnDestroy", false, null, out _ );
		}

		private static void DestroyGameObject( GameObject go )
		{
			if( go.destroyed )
				return;
			foreach( Transform child in go.transform.ChildList() )
				DestroyGameObject( child.gameObject );
			foreach( Component c in go.ComponentList() )
			{
				if( !c.destroyed )
					CallOnDestroy( c );
				c.destroyed = true;
			}
			go.destroyed = true;
			if( go.transform.parentTransform != null )
				go.transform.SetParent( null, false );
			lock( sceneLock )
				scene.Remove( go );
		}

		// ---------------------------------------------------------------- levels

		internal static void RequestLevel( int index, string name )
		{
			lock( sceneLock )
			{
				levelPending = true;
				levelIndex = index;
				levelName = name;
			}
		}

		private static void DoLoadLevel()
		{
			levelPending = false;
			foreach( GameObject go in Snapshot() )
			{
				if( go.transform.parentTransform == null && !go.keepOnLoad )
					DestroyGameObject( go );
			}
			Action<int, string> builder = EngineDriver.SceneBuilder;
			if( builder == null )
				return;
			try
			{
				builder( levelIndex, levelName );
			}
			catch( Exception e )
			{
				Debug.LogException( e );
			}
		}

		// ---------------------------------------------------------------- coroutines

		internal static Coroutine StartCoroutine( MonoBehaviour owner, IEnumerator routine )
		{
			Coroutine co = new Coroutine { owner = owner, routine = routine };
			if( routine == null )
			{
				co.done = true;
				return co;
			}
			if( !owner.IsAlive || !owner.gameObject.activeInHierarchy )
			{
				Debug.LogError( "Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!" );
				co.done = true;
				return co;
			}
			lock( sceneLock )
				coroutines.Add( co );
			Step( co );
			return co;
		}

		private static void Step( Coroutine co )
		{
			object current;
			try
			{
				if( !co.routine.MoveNext() )
				{
					co.done = true;
					return;
				}
				current = co.routine.Current;
			}
			catch( Exception e )
			{
				Debug.LogException( e );
				co.done = true;
				return;
			}
			co.resumeFrame = Time.frameCount + 1;
			// Only WaitForSeconds and WaitForEndOfFrame are recognised. Any other yielded value, a
			// Coroutine or a nested IEnumerator included, resumes in the next frame. Unity would
			// instead wait for that coroutine to finish, or run the nested routine to its end.
			if( current is WaitForSeconds )
			{
				co.waitKind = 1;
				co.resumeTime = (float)( Time.timeD + ( (WaitForSeconds)current ).seconds );
			}
			else if( current is WaitForEndOfFrame )
			{
				co.waitKind = 2;
				co.resumeFrame = inFrame && !inEndOfFrame ? Time.frameCount : Time.frameCount + 1;
			}
			else
				co.waitKind = 0;
		}

		private static void RunCoroutines()
		{
			List<Coroutine> list;
			lock( sceneLock )
				list = new List<Coroutine>( coroutines );
			foreach( Coroutine co in list )
			{
				if( co.done )
					continue;
				if( !co.owner.IsAlive || !co.owner.gameObject.activeInHierarchy )
				{
					co.done = true;
					continue;
				}
				bool ready;
				switch( co.waitKind )
				{
				case 1:
					ready = !inEndOfFrame && Time.frameCount >= co.resumeFrame && Time.timeD >= co.resumeTime;
					break;
				case 2:
					ready = inEndOfFrame && Time.frameCount >= co.resumeFrame;
					break;
				default:
					ready = !inEndOfFrame && Time.frameCount >= co.resumeFrame;
					break;
				}
				if( ready )
					Step( co );
			}
			lock( sceneLock )
				coroutines.RemoveAll( c => c.done );
		}

		// ---------------------------------------------------------------- invokes

		internal static void AddInvoke( MonoBehaviour owner, string method, float delay )
		{
			lock( sceneLock )
				invokes.Add( new PendingInvoke { owner = owner, method = method, due = Time.timeD + delay } );
		}

		private static void RunInvokes()
		{
			List<PendingInvoke> due;
			lock( sceneLock )
			{
				due = invokes.Where( i => i.due <= Time.timeD ).ToList();
				invokes.RemoveAll( i => i.due <= Time.timeD );
			}
			foreach( PendingInvoke i in due )
			{
				if( !i.owner.IsAlive )
					continue;
				if( !CallMessage( i.owner, i.method, false, null, out _ ) )
					Debug.LogError( "Trying to Invoke method: " + i.owner.GetType().Name + "." + i.method + " couldn't be called." );
			}
		}

		// ---------------------------------------------------------------- physics events

		internal static void QueuePhysics( int kind, GameObject a, GameObject b, float speed )
		{
			lock( sceneLock )
				physics.Add( new PhysicsEvent { kind = kind, a = a, b = b, speed = speed } );
		}

		private static readonly string[] physicsMessages = { "OnCollisionEnter", "OnCollisionStay", "OnCollisionExit", "OnTriggerEnter" };

		private static void DeliverPhysics()
		{
			List<PhysicsEvent> list;
			lock( sceneLock )
			{
				list = new List<PhysicsEvent>( physics );
				physics.Clear();
			}
			foreach( PhysicsEvent e in list )
			{
				if( !e.a || !e.b || !e.a.activeInHierarchy )
					continue;
				object info;
				if( e.kind == 3 )
					info = e.b.GetComponent<Collider>() ?? Collider.Bare( e.b );
				else
				{
					Vector3 dir = e.a.transform.position - e.b.transform.position;
					dir = dir.sqrMagnitude > 0f ? dir.normalized : Vector3.up;
					info = new Collision( e.b, dir * e.speed );
				}
				// Only a's scripts get the message, unlike Unity, which sends collision and
				// trigger messages to both objects. The other side needs its own queued call with
				// the arguments swapped.
				foreach( Component c in e.a.ComponentList() )
				{
					if( c is MonoBehaviour && c.IsAlive )
						CallMessage( c, physicsMessages[e.kind], true, info, out _ );
				}
			}
		}
	}
}
