/*
 * EventHelper registers handlers through a register action supplied by the caller and records each
 * one as an event-name and handler pair. It can later unregister them through the matching action:
 * by name, by name and handler, or all at once. It never raises events itself. NoneEventArgs is an
 * EventArgs that carries no data, used by the Event bus for events without arguments.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public static partial class Utils {
	public static partial class Event {
		public class EventHelper<EventHandlerType> {
			public EventHelper( Action<string, EventHandlerType> registerAction, Action<string, EventHandlerType> unregisterAction ) {
				_registerAction = registerAction;
				_unregisterAction = unregisterAction;
			}

			public EventHandlerType AddListener( string eventName, EventHandlerType eventHandler ) {
				_registerAction( eventName, eventHandler );
				_eventHandlers.Add( new Pair<string, EventHandlerType>( eventName, eventHandler ));
				return eventHandler;
			}

			public void AddListeners( IEnumerable<string> eventNames, EventHandlerType eventHandler ) {
				foreach( var eventName in eventNames ) {
					this.AddListener( eventName, eventHandler );
				}
			}

			public void RemoveListener( string eventName, EventHandlerType eventHandler ) {
				// Matching entries are removed from _eventHandlers inside the loop, so the loop
				// walks the result of CopyShallow rather than the list itself. Every matching pair
				// is handled, so a handler registered twice under one name is unregistered twice.
				var eventHandlersCopy = _eventHandlers.CopyShallow();
				foreach( var registeredEvent in eventHandlersCopy ) {
					// object.Equals on delegates compares target and method, so a separately
					// created delegate for the same method still matches.
					if( ( registeredEvent.first == eventName ) && ( object.Equals( registeredEvent.second, eventHandler ) ) ) {
						_eventHandlers.Remove( registeredEvent );
						_unregisterAction( registeredEvent.first, registeredEvent.second );
					}
				}
			}

			public void RemoveListeners( string eventName ) {
				var eventHandlersCopy = _eventHandlers.CopyShallow();
				foreach( var registeredEvent in eventHandlersCopy ) {
					if( registeredEvent.first == eventName ) {
						_eventHandlers.Remove( registeredEvent );
						_unregisterAction( registeredEvent.first, registeredEvent.second );
					}
				}
			}

			public void RemoveAllListeners() {
				// Unregisters every pair in registration order and then clears the list in one
				// step, so no copy is needed here.
				foreach( var registeredEvent in _eventHandlers ) {
					_unregisterAction( registeredEvent.first, registeredEvent.second );
				}
				_eventHandlers.Clear();
			}

			Action<string, EventHandlerType> _registerAction;
			Action<string, EventHandlerType> _unregisterAction;

			IList<Pair<string, EventHandlerType>> _eventHandlers = new List<Pair<string,EventHandlerType>>();
		}

		public class NoneEventArgs : EventArgs {};
	} 
} 
