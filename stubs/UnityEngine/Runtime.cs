// Engine stand-in: time, input, application, screen, settings and the debug log (replaces the game engine's API; no rendering or simulation).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>Each frame advances a fixed step (EngineDriver.FrameStep); game time is scaled by timeScale, real time is not.</summary>
	public static class Time
	{
		internal static double timeD;
		private static double realD;
		private static float delta;

		public static float timeScale = 1f;

		public static float time { get { return (float)timeD; } }
		public static float deltaTime { get { return delta; } }
		public static float realtimeSinceStartup { get { return (float)realD; } }
		internal static int frameCount { get; private set; }

		internal static void Advance()
		{
			frameCount++;
			delta = EngineDriver.FrameStep * timeScale;
			timeD += delta;
			realD += EngineDriver.FrameStep;
		}
	}

	/// <summary>Input as the driver set it; Down/Up hold in the frame of the change.</summary>
	public static class Input
	{
		private static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
		private static readonly HashSet<KeyCode> autoRelease = new HashSet<KeyCode>();
		private static readonly bool[] mouse = new bool[3];
		private static readonly bool[] mouseThisFrame = new bool[3];
		private static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
		private static HashSet<KeyCode> keysThisFrame = new HashSet<KeyCode>();
		private static HashSet<KeyCode> keysPrevious = new HashSet<KeyCode>();

		/// <summary>Always (0, 0, 0): the driver sets no mouse position.</summary>
		public static Vector3 mousePosition { get { return Vector3.zero; } }

		public static bool GetKey( KeyCode key )
		{
			return keysThisFrame.Contains( key );
		}

		public static bool GetKeyDown( KeyCode key )
		{
			return keysThisFrame.Contains( key ) && !keysPrevious.Contains( key );
		}

		public static bool GetKeyUp( KeyCode key )
		{
			return !keysThisFrame.Contains( key ) && keysPrevious.Contains( key );
		}

		public static bool GetMouseButton( int button )
		{
			return button >= 0 && button < 3 && mouseThisFrame[button];
		}

		/// <summary>The value the driver set for the axis (0 for an axis never set).</summary>
		public static float GetAxis( string axisName )
		{
			float v;
			return axes.TryGetValue( axisName, out v ) ? v : 0f;
		}

		internal static void SetKey( KeyCode key, bool down, bool releaseAfterFrame )
		{
			if( down )
				held.Add( key );
			else
				held.Remove( key );
			if( releaseAfterFrame )
				autoRelease.Add( key );
			else
				autoRelease.Remove( key );
		}

		internal static void SetMouse( int button, bool down )
		{
			mouse[button] = down;
		}

		internal static void SetAxis( string name, float value )
		{
			axes[name] = value;
		}

		/// <summary>Takes the state the driver set as this frame's state.</summary>
		internal static void BeginFrame()
		{
			keysThisFrame = new HashSet<KeyCode>( held );
			for( int i = 0; i < 3; i++ )
				mouseThisFrame[i] = mouse[i];
		}

		/// <summary>This frame's state becomes the previous one; pressed keys are released.</summary>
		internal static void EndFrame()
		{
			keysPrevious = keysThisFrame;
			foreach( KeyCode k in autoRelease )
				held.Remove( k );
			autoRelease.Clear();
		}

		internal static void ResetState()
		{
			held.Clear();
			autoRelease.Clear();
			keysThisFrame = new HashSet<KeyCode>();
			keysPrevious = new HashSet<KeyCode>();
			for( int i = 0; i < 3; i++ )
			{
				mouse[i] = false;
				mouseThisFrame[i] = false;
			}
			axes.Clear();
		}
	}

	public enum KeyCode
	{
		Space,
		E, H, L, M, Q, R, T, V, W,
		F1, F2, F3, F10,
		LeftShift
	}

	public enum RuntimePlatform
	{
		LinuxPlayer
	}

	/// <summary>The host application: no web page around it; URLs and page calls are printed.</summary>
	public static class Application
	{
		public static string srcValue = "";
		public static bool webSecurityEnabled = false;
		public static RuntimePlatform platform = RuntimePlatform.LinuxPlayer;

		public static void ExternalCall( string functionName, params object[] args )
		{
			EngineDriver.Write( "Application.ExternalCall: " + functionName + "(" + string.Join( ", ", args ?? new object[0] ) + ")" );
		}

		public static void OpenURL( string url )
		{
			EngineDriver.Write( "Application.OpenURL: " + url );
		}

		/// <summary>At the end of the frame: destroys what DontDestroyOnLoad does not keep, then calls EngineDriver.SceneBuilder(index, null).</summary>
		public static void LoadLevel( int index )
		{
			Lifecycle.RequestLevel( index, null );
		}

		/// <summary>At the end of the frame: destroys what DontDestroyOnLoad does not keep, then calls EngineDriver.SceneBuilder(-1, name).</summary>
		public static void LoadLevel( string name )
		{
			Lifecycle.RequestLevel( -1, name );
		}
	}

	public static class Security
	{
		/// <summary>Always succeeds: no policy server is asked.</summary>
		public static bool PrefetchSocketPolicy( string ip, int atPort )
		{
			return true;
		}

		public static bool PrefetchSocketPolicy( string ip, int atPort, int timeout )
		{
			return true;
		}
	}

	public static class Screen
	{
		public static int width = 1024;
		public static int height = 768;
		public static bool lockCursor;
	}

	public static class QualitySettings
	{
		private static int level = 3;

		public static int GetQualityLevel()
		{
			return level;
		}
	}

	/// <summary>Log calls print one line on stdout (EngineDriver.EchoLog) and add it to EngineDriver.Log.</summary>
	public static class Debug
	{
		private static string Text( object message )
		{
			return message == null ? "Null" : message.ToString();
		}

		public static void Log( object message )
		{
			EngineDriver.Write( Text( message ) );
		}

		public static void LogWarning( object message )
		{
			EngineDriver.Write( "Warning: " + Text( message ) );
		}

		public static void LogError( object message )
		{
			EngineDriver.Write( "Error: " + Text( message ) );
		}

		/// <summary>The exception's type and message, and where it was thrown.</summary>
		internal static void LogException( Exception exception )
		{
			string where = "";
			if( exception.StackTrace != null )
				where = " " + exception.StackTrace.Split( '\n' )[0].Trim();
			EngineDriver.Write( "Exception: " + exception.GetType().FullName + ": " + exception.Message + where );
		}

		public static void DrawRay( Vector3 start, Vector3 dir )
		{
		}
	}
}
