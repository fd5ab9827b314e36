/*
 * Shows every view name the shared debug view controller reports as available, joined by commas
 * under a heading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using static Utils.Debug.Views;

public class DebugViewList : DebugViewTextBase
{
	#region implemented abstract members of DebugViewTextBase

	public override string viewName	{ get { return "List";} }

	protected override string debugText {
		get { return "Available View Names:\n\n" + String.Join(", ", debugViewController.availableViewNames.ToArray());}
	}

	#endregion

	/// <summary>
	/// The controller is looked up on the static game views on each access rather than cached.
	/// </summary>
	static IDebugViewController debugViewController { get { return GameViews.Static.debugViewController; } }

}
