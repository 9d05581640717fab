// Engine stand-in: the immediate-mode GUI, which records what each frame draws (replaces the game engine's API; no rendering or simulation).
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
	/// <summary>One thing an OnGUI call drew: kind, text, texture name and absolute rect (group offsets and GUI.matrix applied).</summary>
	public sealed class DrawnItem
	{
		/// <summary>Label, Box, Button, TextField, TextArea, Slider or Texture.</summary>
		internal string Kind;
		public string Text;
		/// <summary>The texture's name (Texture draws and texture buttons), else null.</summary>
		public string Texture;
		/// <summary>GUI pixels, y downward from the top of the screen.</summary>
		public Rect Rect;
		public Color Color;
		/// <summary>A slider's value.</summary>
		internal float Value;

		public override string ToString()
		{
			string what = Kind;
			if( Text != null )
				what += " \"" + Text.Replace( "\n", "\\n" ) + "\"";
			if( Texture != null )
				what += " [" + Texture + "]";
			if( Kind == "Slider" )
				what += " " + Value.ToString( "0.###", CultureInfo.InvariantCulture );
			return string.Format( CultureInfo.InvariantCulture, "{0} at ({1:0.#}, {2:0.#}, {3:0.#}, {4:0.#})", what, Rect.x, Rect.y, Rect.width, Rect.height );
		}
	}

	public enum TextAnchor
	{
		UpperLeft,
		MiddleCenter
	}

	public enum ScaleMode
	{
		StretchToFill
	}

	public class RectOffset
	{
		internal RectOffset()
		{
		}

		public RectOffset( int left, int right, int top, int bottom )
		{
		}
	}

	public class GUIStyleState
	{
		public Color textColor = Color.black;
	}

	/// <summary>How a control looks: data only. A string (a style name) converts to a new style.</summary>
	public class GUIStyle
	{
		public GUIStyleState normal = new GUIStyleState();
		public Font font;
		public int fontSize;
		public TextAnchor alignment = TextAnchor.UpperLeft;
		public bool wordWrap;
		public RectOffset padding = new RectOffset();

		public GUIStyle()
		{
		}

		public GUIStyle( string name )
		{
		}

		public static implicit operator GUIStyle( string name )
		{
			return new GUIStyle( name );
		}
	}

	public class GUISkin : Object
	{
	}

	public static class GUIUtility
	{
		/// <summary>Scales the following GUI drawing by 'scale' around the GUI point 'pivot'.</summary>
		public static void ScaleAroundPivot( Vector2 scale, Vector2 pivot )
		{
			Vector3 p = pivot;
			GUI.matrix = Matrix4x4.TRS( p, Quaternion.identity, Vector3.one )
				* Matrix4x4.TRS( Vector3.zero, Quaternion.identity, new Vector3( scale.x, scale.y, 1f ) )
				* Matrix4x4.TRS( -p, Quaternion.identity, Vector3.one )
				* GUI.matrix;
		}
	}

	/// <summary>
	/// Records every control an OnGUI call draws. Button returns true in the frame the driver clicked
	/// inside its absolute rect (the first such button takes the click). GUI state (color, matrix, depth,
	/// skin, groups) starts afresh for each script's OnGUI call.
	/// </summary>
	public static class GUI
	{
		private static readonly GUISkin defaultSkin = new GUISkin { name = "default" };
		private static GUISkin skinValue;
		private static Matrix4x4 matrixValue = Matrix4x4.identity;
		private static readonly List<Vector2> groups = new List<Vector2>();
		private static List<DrawnItem> draws = new List<DrawnItem>();
		internal static Vector2? pendingClick;
		private static Vector2? activeClick;
		private static bool clickUsed;

		public static Color color = Color.white;
		public static int depth;

		public static GUISkin skin
		{
			get { return skinValue ?? defaultSkin; }
			set { skinValue = value; }
		}

		public static Matrix4x4 matrix
		{
			get { return matrixValue; }
			set { matrixValue = value; }
		}

		internal static void BeginFrame()
		{
			activeClick = pendingClick;
			pendingClick = null;
			clickUsed = false;
			draws = new List<DrawnItem>();
		}

		internal static void BeginCall()
		{
			color = Color.white;
			depth = 0;
			skinValue = null;
			matrixValue = Matrix4x4.identity;
			groups.Clear();
			GUILayout.ResetLayout();
		}

		internal static List<DrawnItem> EndFrame()
		{
			List<DrawnItem> done = draws;
			draws = new List<DrawnItem>();
			activeClick = null;
			return done;
		}

		internal static void PushGroup( float x, float y )
		{
			Vector2 o = groups.Count > 0 ? groups[groups.Count - 1] : Vector2.zero;
			groups.Add( new Vector2( o.x + x, o.y + y ) );
		}

		internal static void PopGroup()
		{
			if( groups.Count > 0 )
				groups.RemoveAt( groups.Count - 1 );
		}

		private static Rect Absolute( Rect r )
		{
			Vector2 o = groups.Count > 0 ? groups[groups.Count - 1] : Vector2.zero;
			Vector3 a = matrixValue.MultiplyPoint3x4( new Vector3( r.x + o.x, r.y + o.y, 0f ) );
			Vector3 b = matrixValue.MultiplyPoint3x4( new Vector3( r.x + o.x + r.width, r.y + o.y + r.height, 0f ) );
			return new Rect( Math.Min( a.x, b.x ), Math.Min( a.y, b.y ), Math.Abs( b.x - a.x ), Math.Abs( b.y - a.y ) );
		}

		private static Rect Record( string kind, string text, Texture texture, Rect position )
		{
			Rect abs = Absolute( position );
			draws.Add( new DrawnItem
			{
				Kind = kind,
				Text = text,
				Texture = ReferenceEquals( texture, null ) ? null : texture.name,
				Rect = abs,
				Color = color
			} );
			return abs;
		}

		private static bool Clicked( Rect abs )
		{
			if( clickUsed || !activeClick.HasValue || !abs.Contains( activeClick.Value ) )
				return false;
			clickUsed = true;
			return true;
		}

		public static void Label( Rect position, string text, GUIStyle style = null )
		{
			Record( "Label", text, null, position );
		}

		public static void Box( Rect position, string text, GUIStyle style = null )
		{
			Record( "Box", text, null, position );
		}

		public static bool Button( Rect position, string text, GUIStyle style = null )
		{
			return Clicked( Record( "Button", text, null, position ) );
		}

		public static bool Button( Rect position, Texture image, GUIStyle style )
		{
			return Clicked( Record( "Button", null, image, position ) );
		}

		/// <summary>Returns the text unchanged.</summary>
		public static string TextField( Rect position, string text, GUIStyle style = null )
		{
			Record( "TextField", text, null, position );
			return text;
		}

		public static string TextArea( Rect position, string text, GUIStyle style = null )
		{
			Record( "TextArea", text, null, position );
			return text;
		}

		/// <summary>Returns the value unchanged.</summary>
		public static float HorizontalSlider( Rect position, float value, float leftValue, float rightValue )
		{
			Record( "Slider", null, null, position );
			draws[draws.Count - 1].Value = value;
			return value;
		}

		/// <summary>A null texture draws nothing.</summary>
		public static void DrawTexture( Rect position, Texture image, ScaleMode scaleMode = ScaleMode.StretchToFill )
		{
			if( !ReferenceEquals( image, null ) )
				Record( "Texture", null, image, position );
		}

		/// <summary>Controls inside are placed relative to the group's top-left corner.</summary>
		public static void BeginGroup( Rect position )
		{
			PushGroup( position.x, position.y );
		}

		public static void EndGroup()
		{
			PopGroup();
		}

		/// <summary>Controls inside are offset by position minus the scroll position; the scroll position is returned unchanged.</summary>
		public static Vector2 BeginScrollView( Rect position, Vector2 scrollPosition, Rect viewRect )
		{
			PushGroup( position.x - scrollPosition.x, position.y - scrollPosition.y );
			return scrollPosition;
		}

		public static void EndScrollView()
		{
			PopGroup();
		}

		/// <summary>Inert: controls have no names here.</summary>
		public static void SetNextControlName( string name )
		{
		}

		public static void FocusControl( string name )
		{
		}
	}

	/// <summary>Automatic layout: controls stack downward (or rightward inside BeginHorizontal), about 21 pixels a line.</summary>
	public static class GUILayout
	{
		private class Scope
		{
			public bool horizontal;
			public bool area;
			public float x;
			public float y;
			public float width;
			public float cursor;
			public float extent;
		}

		private const float LineHeight = 21f;
		private const float CharWidth = 7f;
		private static readonly List<Scope> scopes = new List<Scope>();

		internal static void ResetLayout()
		{
			scopes.Clear();
		}

		private static Scope Top
		{
			get
			{
				if( scopes.Count == 0 )
					scopes.Add( new Scope { width = Screen.width } );
				return scopes[scopes.Count - 1];
			}
		}

		private static Rect Place( float width, float height )
		{
			Scope s = Top;
			Rect r;
			if( s.horizontal )
			{
				r = new Rect( s.x + s.cursor, s.y, width, height );
				s.cursor += width;
				s.extent = Math.Max( s.extent, height );
			}
			else
			{
				r = new Rect( s.x, s.y + s.cursor, width, height );
				s.cursor += height;
				s.extent = Math.Max( s.extent, width );
			}
			return r;
		}

		private static void Push( bool horizontal )
		{
			Scope parent = Top;
			Scope s = new Scope { horizontal = horizontal, width = parent.width };
			s.x = parent.horizontal ? parent.x + parent.cursor : parent.x;
			s.y = parent.horizontal ? parent.y : parent.y + parent.cursor;
			scopes.Add( s );
		}

		private static void Pop()
		{
			if( scopes.Count <= 1 || Top.area )
				return;
			Scope s = Top;
			scopes.RemoveAt( scopes.Count - 1 );
			if( s.horizontal )
				Place( s.cursor, s.extent );
			else
				Place( s.extent, s.cursor );
		}

		public static void Label( string text )
		{
			string[] lines = ( text ?? "" ).Split( '\n' );
			int longest = 0;
			foreach( string l in lines )
				longest = Math.Max( longest, l.Length );
			float width = Top.horizontal ? longest * CharWidth + 8f : Top.width;
			GUI.Label( Place( width, LineHeight * lines.Length ), text );
		}

		public static void Space( float pixels )
		{
			Top.cursor += pixels;
		}

		public static void BeginHorizontal()
		{
			Push( true );
		}

		public static void EndHorizontal()
		{
			Pop();
		}

		/// <summary>A GUI group at screenRect with its own vertical layout.</summary>
		public static void BeginArea( Rect screenRect )
		{
			if( scopes.Count == 0 )
				scopes.Add( new Scope { width = Screen.width } );
			GUI.PushGroup( screenRect.x, screenRect.y );
			scopes.Add( new Scope { area = true, width = screenRect.width } );
		}

		public static void EndArea()
		{
			while( scopes.Count > 1 && !Top.area )
				scopes.RemoveAt( scopes.Count - 1 );
			if( scopes.Count > 1 )
			{
				scopes.RemoveAt( scopes.Count - 1 );
				GUI.PopGroup();
			}
		}
	}
}
