// Stands in for the InControl input library (PlayerActionSet, PlayerAction, PlayerOneAxisAction,
// PlayerTwoAxisAction, Key, InputControlType). No input device is attached here, so every action
// reads 0 whatever its bindings.
using System.Collections.Generic;
using UnityEngine;

namespace InControl
{
	/// <summary>
	/// Only these twelve keys exist here; InControl's Key enum covers the whole keyboard.
	/// </summary>
	public enum Key
	{
		A, D, E, Q, S, W, LeftArrow, RightArrow, UpArrow, DownArrow, Equals, Minus
	}

	public enum InputControlType
	{
		LeftStickLeft, LeftStickRight, LeftStickUp, LeftStickDown, RightStickUp, RightStickDown
	}

	public abstract class PlayerActionSet
	{
		readonly List<PlayerAction> _actions = new List<PlayerAction>();

		protected PlayerAction CreatePlayerAction(string name)
		{
			var action = new PlayerAction(name);
			_actions.Add(action);
			return action;
		}

		protected PlayerOneAxisAction CreateOneAxisPlayerAction(PlayerAction negativeAction, PlayerAction positiveAction)
		{
			return new PlayerOneAxisAction(negativeAction, positiveAction);
		}

		protected PlayerTwoAxisAction CreateTwoAxisPlayerAction(PlayerAction negativeX, PlayerAction positiveX, PlayerAction negativeY, PlayerAction positiveY)
		{
			return new PlayerTwoAxisAction(negativeX, positiveX, negativeY, positiveY);
		}

		/// <summary>
		/// Only empties this set's list; InControl's Destroy also takes the set out of those the
		/// input manager updates.
		/// </summary>
		public void Destroy()
		{
			_actions.Clear();
		}
	}

	public class PlayerAction
	{
		readonly List<object> _bindings = new List<object>();

		internal PlayerAction(string name)
		{
		}

		// The strongest of the bound controls; with no device each one reads 0.
		internal float Value { get { return 0f; } }

		public void AddDefaultBinding(Key key)
		{
			_bindings.Add(key);
		}

		public void AddDefaultBinding(InputControlType control)
		{
			_bindings.Add(control);
		}
	}

	public class PlayerOneAxisAction
	{
		readonly PlayerAction _negative;
		readonly PlayerAction _positive;

		internal PlayerOneAxisAction(PlayerAction negative, PlayerAction positive)
		{
			_negative = negative;
			_positive = positive;
		}

		public float Value { get { return _positive.Value - _negative.Value; } }
	}

	public class PlayerTwoAxisAction
	{
		readonly PlayerOneAxisAction _x;
		readonly PlayerOneAxisAction _y;

		internal PlayerTwoAxisAction(PlayerAction negativeX, PlayerAction positiveX, PlayerAction negativeY, PlayerAction positiveY)
		{
			_x = new PlayerOneAxisAction(negativeX, positiveX);
			_y = new PlayerOneAxisAction(negativeY, positiveY);
		}

		public Vector2 Value { get { return new Vector2(_x.Value, _y.Value); } }
	}
}
