// Stands in for the Opencoding "Console" asset's command system (Opencoding.CommandHandlerSystem):
// [CommandHandler] methods of registered objects run when a line "Name arg1 arg2 ..." is typed.
// HandleCommand is this stand-in's entry for a typed line (the start feeds it standard input).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Opencoding.CommandHandlerSystem
{
	[AttributeUsage(AttributeTargets.Method)]
	public class CommandHandlerAttribute : Attribute
	{
		public string Description { get; set; }
	}

	public static class CommandHandlers
	{
		static readonly List<KeyValuePair<object, MethodInfo>> handlers = new List<KeyValuePair<object, MethodInfo>>();

		public static void RegisterCommandHandlers(object target)
		{
			foreach (MethodInfo method in target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
			{
				if (method.IsDefined(typeof(CommandHandlerAttribute), true))
					handlers.Add(new KeyValuePair<object, MethodInfo>(target, method));
			}
		}

		public static void UnregisterCommandHandlers(object target)
		{
			handlers.RemoveAll(h => h.Key == target);
		}

		// Runs the handler named by the line's first word (any case) with the following words as its
		// arguments; a string as last parameter takes the rest of the line.
		public static void HandleCommand(string line)
		{
			string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0)
				return;
			var candidates = handlers.Where(h => string.Equals(h.Value.Name, words[0], StringComparison.OrdinalIgnoreCase)).ToList();
			if (candidates.Count == 0)
			{
				UnityEngine.Debug.LogError("Unknown command: " + words[0]);
				return;
			}
			string[] arguments = words.Skip(1).ToArray();
			foreach (var handler in candidates)
			{
				object[] values = ConvertArguments(handler.Value.GetParameters(), arguments);
				if (values != null)
				{
					try
					{
						handler.Value.Invoke(handler.Key, values);
					}
					catch (TargetInvocationException e)
					{
						UnityEngine.Debug.LogException(e.InnerException);
					}
					return;
				}
			}
			UnityEngine.Debug.LogError("Bad arguments for command " + words[0] + ": " + string.Join(" ", arguments));
		}

		static object[] ConvertArguments(ParameterInfo[] parameters, string[] arguments)
		{
			if (parameters.Length > 0 && parameters[parameters.Length - 1].ParameterType == typeof(string) && arguments.Length > parameters.Length)
				arguments = arguments.Take(parameters.Length - 1).Append(string.Join(" ", arguments.Skip(parameters.Length - 1))).ToArray();
			if (arguments.Length != parameters.Length)
				return null;
			var values = new object[parameters.Length];
			for (int i = 0; i < parameters.Length; i++)
			{
				Type type = parameters[i].ParameterType;
				int intValue;
				float floatValue;
				bool boolValue;
				if (type == typeof(string))
					values[i] = arguments[i];
				else if (type == typeof(int) && int.TryParse(arguments[i], NumberStyles.Integer, CultureInfo.InvariantCulture, out intValue))
					values[i] = intValue;
				else if (type == typeof(float) && float.TryParse(arguments[i], NumberStyles.Float, CultureInfo.InvariantCulture, out floatValue))
					values[i] = floatValue;
				else if (type == typeof(bool) && bool.TryParse(arguments[i], out boolValue))
					values[i] = boolValue;
				else
					return null;
			}
			return values;
		}
	}
}
