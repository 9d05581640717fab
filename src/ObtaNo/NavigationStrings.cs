/*
 * Lowercase string keys for navigation commands, so callers share one spelling for each command.
 */
namespace ObtaNo
{
	public class NavigationStrings{
		public const string BACK = "back";
		public const string DOWN = "down";
		public const string UP = "up";
		public const string RIGHT = "right";
		public const string LEFT = "left";
		public const string ACTIVATE = "activate";
	}
}
