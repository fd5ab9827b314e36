// Stands in for Opencoding.Console.DebugConsole of the Opencoding "Console" asset: the in-game
// console window, never shown here (typed commands go to CommandHandlers.HandleCommand).
namespace Opencoding.Console
{
	public static class DebugConsole
	{
		public static bool IsVisible { get { return false; } }
	}
}
