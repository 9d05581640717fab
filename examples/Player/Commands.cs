// Example player: the typed engine events and SDK calls (keys, mouse, axes, clicks, collisions, inspection, `sdk PATH [ARGS]`).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using ObtaNo;
using ObtaNo.Devices;
using UnityEngine;

namespace Player
{
	/// <summary>
	/// Turns one typed line into an engine event through EngineDriver, a text report on objects or
	/// drawn items, or a reflective read, write or call on the SDK, and returns the text that
	/// describes the outcome.
	/// </summary>
	public static class Commands
	{
		/// <summary>
		/// Returned whenever the command word is unknown or a known command gets the wrong number
		/// of words, because every failed count check breaks out of the switch.
		/// </summary>
		public const string Usage = "usage: key K | hold K | release K | mouse N down|up | axis NAME VALUE | click X Y | collide A B SPEED | stay A B | exit A B | trigger A B | inspect NAME | screen | sdk PATH [ARGS] | quit";

		/// <summary>
		/// Numbers are parsed and printed with the invariant culture, so "0.5" means the same on
		/// every system locale.
		/// </summary>
		static readonly CultureInfo inv = CultureInfo.InvariantCulture;
		/// <summary>
		/// Used only to test whether the first part of an sdk path names a BMConnection member,
		/// whether instance or static, including inherited statics.
		/// </summary>
		const BindingFlags Members = BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static | BindingFlags.FlattenHierarchy;

		/// <summary>
		/// Runs one typed command on the calling (frame) thread; prints and returns what it printed.
		/// </summary>
		public static string Run(string line)
		{
			string text;
			// Parse errors, unknown keys and missing objects all throw, and they come back as
			// "error: ..." text instead of escaping into the frame loop.
			try
			{
				text = Execute(Split(line ?? ""));
			}
			catch (Exception e)
			{
				text = "error: " + e.Message;
			}
			// A blank line gives empty text, so nothing is printed for it.
			if (text.Length > 0)
			{
				Console.Out.WriteLine(text);
			}
			return text;
		}

		/// <summary>Splits on spaces; "double quoted" parts keep their spaces.</summary>
		public static List<string> Split(string line)
		{
			// The quoted alternative is tried first. For example, `sdk Foo.Bar "a b" 3` gives
			// [sdk, Foo.Bar, a b, 3], and `""` gives one empty word.
			return Regex.Matches(line, "\"([^\"]*)\"|(\\S+)").Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value).ToList();
		}

		static string Execute(List<string> a)
		{
			if (a.Count == 0)
			{
				return "";
			}
			// Only the command word is lowercased; the arguments keep their case, and object names
			// are matched exactly.
			string command = a[0].ToLowerInvariant();
			switch (command)
			{
				case "key":
				case "hold":
				case "release":
					if (a.Count != 2) break;
					KeyCode key = Key(a[1]);
					// `key` presses once, while `hold` and `release` set the held state to true
					// and false.
					if (command == "key") EngineDriver.PressKey(key);
					else EngineDriver.SetKey(key, command == "hold");
					return command + " " + key;
				case "mouse":
					// "down" and "up" are compared case-sensitively, because only the command word
					// was lowercased.
					if (a.Count != 3 || (a[2] != "down" && a[2] != "up")) break;
					EngineDriver.SetMouseButton(int.Parse(a[1], inv), a[2] == "down");
					return "mouse " + a[1] + " " + a[2];
				case "axis":
					if (a.Count != 3) break;
					EngineDriver.SetAxis(a[1], float.Parse(a[2], inv));
					return "axis " + a[1] + " = " + a[2];
				case "click":
					if (a.Count != 3) break;
					EngineDriver.Click(float.Parse(a[1], inv), float.Parse(a[2], inv));
					return "click " + a[1] + " " + a[2];
				case "collide":
					if (a.Count != 4) break;
					// Both objects are looked up before any event is sent, so a missing name sends
					// nothing.
					EngineDriver.Collide(Find(a[1]), Find(a[2]), float.Parse(a[3], inv));
					return "collide " + a[1] + " with " + a[2] + " at " + a[3];
				case "stay":
				case "exit":
				case "trigger":
					if (a.Count != 3) break;
					GameObject x = Find(a[1]), y = Find(a[2]);
					if (command == "stay") EngineDriver.Stay(x, y);
					else if (command == "exit") EngineDriver.Exit(x, y);
					else EngineDriver.Trigger(x, y);
					return command + " " + a[1] + " " + a[2];
				case "inspect":
					if (a.Count != 2) break;
					return Inspect(Find(a[1]));
				// `screen` checks no word count, so extra words after it are ignored.
				case "screen":
					IReadOnlyList<DrawnItem> draws = EngineDriver.LastFrameDraws;
					return draws.Count == 0 ? "(nothing drawn)" : string.Join(Environment.NewLine, draws.Select(d => d.ToString()));
				case "sdk":
					if (a.Count < 2) break;
					// Every word after the path becomes an argument for the member at the end of
					// it.
					return Sdk(a[1], a.Skip(2).ToList());
			}
			return Usage;
		}

		static KeyCode Key(string name)
		{
			// A case-insensitive scan over the names, so "space" finds Space; numeric text is
			// never matched because only names are compared.
			foreach (string n in Enum.GetNames(typeof(KeyCode)))
			{
				if (string.Equals(n, name, StringComparison.OrdinalIgnoreCase))
				{
					return (KeyCode)Enum.Parse(typeof(KeyCode), n);
				}
			}
			throw new ArgumentException("no key " + name);
		}

		/// <summary>The object of that name, an active one first.</summary>
		public static GameObject Find(string name)
		{
			// The name comparison is exact and case-sensitive. Active objects are preferred, but
			// an inactive one such as a kept-aside prefab can still be found.
			List<GameObject> all = EngineDriver.AllObjects.Where(o => o.name == name).ToList();
			GameObject found = all.FirstOrDefault(o => o.activeInHierarchy) ?? all.FirstOrDefault();
			if (found == null)
			{
				throw new ArgumentException("no object " + name);
			}
			return found;
		}

		static string Inspect(GameObject go)
		{
			StringBuilder s = new StringBuilder();
			// Position, rotation and active state are printed once here, which is why the
			// Transform component is skipped below.
			s.Append(go.name + " (tag " + go.tag + ")");
			s.Append("\n  position " + Format(go.transform.position) + ", rotation " + Format(go.transform.eulerAngles) + ", active " + Format(go.activeInHierarchy));
			foreach (Component c in go.GetComponents<Component>())
			{
				if (c is Transform)
				{
					continue;
				}
				s.Append("\n  " + c.GetType().Name);
				foreach (MemberInfo m in c.GetType().GetMembers(BindingFlags.Public | BindingFlags.Instance))
				{
					// Members declared on UnityEngine.Object or Component, such as name and tag,
					// are left out so that each component lists only its own values.
					if (m.DeclaringType == typeof(UnityEngine.Object) || m.DeclaringType == typeof(Component))
					{
						continue;
					}
					FieldInfo f = m as FieldInfo;
					PropertyInfo p = m as PropertyInfo;
					// Write-only properties and indexers give a null type and are skipped.
					Type type = f != null ? f.FieldType : p != null && p.CanRead && p.GetIndexParameters().Length == 0 ? p.PropertyType : null;
					if (type == null || !Simple(type))
					{
						continue;
					}
					object value;
					try
					{
						// A getter that throws drops only that one member from the listing.
						value = f != null ? f.GetValue(c) : p.GetValue(c);
					}
					catch (Exception)
					{
						continue;
					}
					s.Append("\n    " + m.Name + " = " + Format(value));
				}
			}
			return s.ToString();
		}

		static bool Simple(Type t)
		{
			// Any engine object type counts as simple because Format prints it by its name.
			return t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(Vector2) || t == typeof(Vector3) || t == typeof(Quaternion)
				|| t == typeof(Color) || t == typeof(Rect) || t == typeof(JointSpring) || typeof(UnityEngine.Object).IsAssignableFrom(t);
		}

		/// <summary>A value as the commands print it: numbers to three decimals, vectors by their parts, engine objects by name.</summary>
		public static string Format(object v)
		{
			// A destroyed engine object tests false through its bool conversion and prints as
			// "null", just like a real null.
			if (v == null || (v is UnityEngine.Object && !(UnityEngine.Object)v))
			{
				return "null";
			}
			if (v is float || v is double)
			{
				// Values are rounded to three places, so 1.23456 prints "1.235" and 2.0 prints
				// "2"; -0.0001 rounds to -0, which the zero test turns into "0".
				double d = Math.Round(System.Convert.ToDouble(v), 3);
				return (d == 0 ? 0 : d).ToString("0.###", inv);
			}
			if (v is bool)
			{
				return (bool)v ? "true" : "false";
			}
			if (v is Vector2 || v is Vector3 || v is Quaternion)
			{
				// All three types share one path. A Vector2 is widened and its z is not printed; a
				// Quaternion's x, y and z are copied and its w is appended, so the identity prints
				// "(0, 0, 0, 1)".
				Quaternion q = v is Quaternion ? (Quaternion)v : new Quaternion();
				Vector3 p = v is Vector3 ? (Vector3)v : v is Vector2 ? (Vector3)(Vector2)v : new Vector3(q.x, q.y, q.z);
				string parts = Format(p.x) + ", " + Format(p.y) + (v is Vector2 ? "" : ", " + Format(p.z)) + (v is Quaternion ? ", " + Format(q.w) : "");
				return "(" + parts + ")";
			}
			if (v is UnityEngine.Object)
			{
				return ((UnityEngine.Object)v).name;
			}
			if (v is JointSpring)
			{
				return "target " + Format(((JointSpring)v).targetPosition);
			}
			// Strings are excluded because they enumerate as chars; the elements of a collection
			// are formatted recursively.
			if (v is IEnumerable && !(v is string))
			{
				return "[" + string.Join(", ", ((IEnumerable)v).Cast<object>().Select(Format)) + "]";
			}
			return System.Convert.ToString(v, inv);
		}

		// ---------------------------------------------------------------- sdk PATH [ARGS]

		static string Sdk(string path, List<string> args)
		{
			string[] parts = path.Split('.');
			Type type = typeof(BMConnection);
			object target = null;
			int i = 0;
			// When BMConnection has no member of that name, the part is read as a type name in
			// BMConnection's assembly. Types without a namespace sort first, because false orders
			// before true, and a bare type needs at least one more part.
			if (type.GetMember(parts[0], Members).Length == 0)
			{
				type = typeof(BMConnection).Assembly.GetTypes().Where(t => t.Name == parts[0]).OrderBy(t => t.Namespace != null).FirstOrDefault();
				if (type == null || parts.Length < 2)
				{
					return "error: no member or type " + parts[0];
				}
				i = 1;
			}
			else if (type.GetMember(parts[0], BindingFlags.Public | BindingFlags.Instance).Length > 0)
			{
				// Instance members need the live connection; static members keep a null target.
				target = BMConnection.getInstance();
				if (target == null)
				{
					return "error: no BMConnection in the scene";
				}
			}
			try
			{
				// Every part except the last is read, and each result becomes the next target. Its
				// runtime type is used for the next lookup: "A.B.C" reads A, then B, then acts on
				// C.
				for (; i < parts.Length - 1; i++)
				{
					object next = Get(type, target, parts[i]);
					if (next == null)
					{
						return "error: " + string.Join(".", parts, 0, i + 1) + " is null";
					}
					target = next;
					type = next.GetType();
				}
				return "-> " + Last(type, target, parts[parts.Length - 1], args);
			}
			catch (TargetInvocationException e)
			{
				// Exceptions thrown inside invoked members are unwrapped to their own message; any
				// other exception goes up to Run.
				return "error: " + (e.InnerException ?? e).Message;
			}
		}

		static BindingFlags Flags(object target)
		{
			// With a null target only statics are visible, so the instance members of a type
			// reached by name are not found.
			return BindingFlags.Public | BindingFlags.FlattenHierarchy | (target == null ? BindingFlags.Static : BindingFlags.Static | BindingFlags.Instance);
		}

		static object Get(Type type, object target, string name)
		{
			// A property is tried before a field of the same name, and a static getter is called
			// with a null target.
			PropertyInfo p = type.GetProperty(name, Flags(target));
			if (p != null && p.CanRead)
			{
				return p.GetValue(p.GetGetMethod().IsStatic ? null : target);
			}
			FieldInfo f = type.GetField(name, Flags(target));
			if (f != null)
			{
				return f.GetValue(f.IsStatic ? null : target);
			}
			throw new ArgumentException("no readable member " + name + " on " + type.Name);
		}

		static string Last(Type type, object target, string name, List<string> args)
		{
			PropertyInfo p = type.GetProperty(name, Flags(target));
			FieldInfo f = type.GetField(name, Flags(target));
			if (p != null || f != null)
			{
				// With one value the member is set and the converted value is echoed; with none it
				// is read; with more than one an exception is thrown.
				if (args.Count == 1)
				{
					Type t = p != null ? p.PropertyType : f.FieldType;
					object value = Argument(args[0], t);
					if (p != null && p.CanWrite) p.SetValue(p.GetSetMethod().IsStatic ? null : target, value);
					else if (f != null && !f.IsInitOnly) f.SetValue(f.IsStatic ? null : target, value);
					else throw new ArgumentException(name + " cannot be set");
					return Format(value);
				}
				if (args.Count > 1)
				{
					throw new ArgumentException(name + " takes at most one value");
				}
				return Format(Get(type, target, name));
			}
			// Generic method definitions are excluded. Overloads are tried fewest parameters
			// first, and device parameters are filled in rather than counted, so (BMDevice d, int
			// n) matches a single argument "3".
			List<MethodInfo> methods = type.GetMethods(Flags(target)).Where(m => m.Name == name && !m.IsGenericMethodDefinition).ToList();
			if (methods.Count == 0)
			{
				throw new ArgumentException("no member " + name + " on " + type.Name);
			}
			string problem = "no overload of " + name + " takes " + args.Count + " argument(s)";
			foreach (MethodInfo m in methods.OrderBy(m => m.GetParameters().Length))
			{
				ParameterInfo[] ps = m.GetParameters();
				if (ps.Count(q => !IsDevice(q.ParameterType)) != args.Count)
				{
					continue;
				}
				object[] values = new object[ps.Length];
				int next = 0;
				try
				{
					for (int k = 0; k < ps.Length; k++)
					{
						if (IsDevice(ps[k].ParameterType))
						{
							// Device parameters receive the current controller device, and the
							// overload fails when there is none.
							values[k] = BMConnection.ControllerDevice;
							if (values[k] == null) throw new ArgumentException("no controller device connected");
						}
						else if (ps[k].GetCustomAttribute<ParamArrayAttribute>() != null)
						{
							// A params parameter takes exactly one word, wrapped as object[].
							values[k] = new object[] { args[next++] };
						}
						else
						{
							values[k] = Argument(args[next++], ps[k].ParameterType);
						}
					}
				}
				catch (Exception e)
				{
					// The conversion failure is remembered and the next overload is tried; the
					// last message is thrown if no overload fits.
					problem = e.Message;
					continue;
				}
				// The invoke sits outside the try, so an exception from the method itself is not
				// mistaken for an argument mismatch.
				object result = m.Invoke(m.IsStatic ? null : target, values);
				return m.ReturnType == typeof(void) ? "(void)" : Format(result);
			}
			throw new ArgumentException(problem);
		}

		static bool IsDevice(Type t)
		{
			// Exact type equality is used, so device subclasses are converted from text like any
			// other type.
			return t == typeof(BMDevice) || t == typeof(AbstractDevice) || t == typeof(TouchDevice);
		}

		/// <summary>A typed argument from its text: enums by name, numbers, bools, strings, vectors as x,y[,z].</summary>
		public static object Argument(string text, Type t)
		{
			// An object parameter receives the raw text.
			if (t == typeof(string) || t == typeof(object))
			{
				return text;
			}
			if (t.IsEnum)
			{
				string n = Enum.GetNames(t).FirstOrDefault(e => string.Equals(e, text, StringComparison.OrdinalIgnoreCase));
				if (n == null) throw new ArgumentException("no " + t.Name + " " + text + "; one of " + string.Join(", ", Enum.GetNames(t)));
				return Enum.Parse(t, n);
			}
			if (t == typeof(Vector2) || t == typeof(Vector3))
			{
				// Missing parts become zero: "1,2" gives (1, 2, 0), and for a Vector2 the text
				// "1,2,3" keeps only (1, 2).
				float[] c = text.Split(',').Select(s => float.Parse(s, inv)).ToArray();
				Vector3 v = new Vector3(c[0], c.Length > 1 ? c[1] : 0f, c.Length > 2 ? c[2] : 0f);
				return t == typeof(Vector2) ? (object)(Vector2)v : v;
			}
			if (t.IsPrimitive)
			{
				// Other primitives convert through ChangeType with the invariant culture.
				return System.Convert.ChangeType(text, t, inv);
			}
			throw new ArgumentException("cannot take a " + t.Name + " from text");
		}
	}
}
