using System;
using System.Collections.Generic;

/// <summary>
/// Game-wide events keyed by name, each carrying an optional dictionary of data. Listeners are
/// called at once, in the order they were added, on the thread that raises the event.
/// </summary>
public static class DynamicEvent {
	public class Args : EventArgs {
		public string name;
		public IDictionary<string, object> data;
	}

	public static void Raise( string name ) {
		Raise( name, new Dictionary<string, object>() );
	}

	public static void Raise( string name, IDictionary<string, object> data ) {
		Utils.Event.RaiseEvent<string, Args>( name, new Args { name = name, data = data } );
	}

	public static EventHandler<Args> AddListener( string name, EventHandler<Args> handler ) {
		return Utils.Event.AddListener<string, Args>( name, handler );
	}

	public static void RemoveListener( string name, EventHandler<Args> handler ) {
		Utils.Event.RemoveListener<string, Args>( name, handler );
	}
}
