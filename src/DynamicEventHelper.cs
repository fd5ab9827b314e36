using System;

/// <summary>
/// Keeps track of the DynamicEvent listeners an object adds, so it can remove them all at once.
/// </summary>
public class DynamicEventHelper : Utils.Event.EventHelper<EventHandler<DynamicEvent.Args>> {
	public DynamicEventHelper()
		: base( ( name, handler ) => DynamicEvent.AddListener( name, handler ), DynamicEvent.RemoveListener ) {
	}
}
