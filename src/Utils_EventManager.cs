/*
 * A global event bus keyed by any key type. Each combination of key type and event-args type gets
 * its own EventSystem singleton, created on first use by Get. The singleton maps each key to an
 * EventContainer wrapping a multicast event. The overloads without an args type use NoneEventArgs.
 * Raising, adding and removing all take one lock per generic combination, so handlers run while
 * that lock is held. Removing the last handler of the last key discards the singleton, and the
 * next Get builds a fresh one.
 */
using System;
using System.Collections.Generic;

public static partial class Utils {
	
	public static partial class Event {
		//
		// Suprisingly, the EventArgs class doesn't seem to have
		// any generic 'blank with no further information'-type child class.
		//
		// So here we go.

		public static void RaiseEvent<TKey>( TKey eventKey ) {
			Event.RaiseEvent<TKey, NoneEventArgs>( eventKey );
		}

		public static void AddListener<TKey>( TKey listenToKey, EventHandler<NoneEventArgs> receiverDelegate ) {
			var eventSystem = Get<TKey, NoneEventArgs>();
			eventSystem.AddListener( listenToKey, receiverDelegate );
		}

		public static void RemoveListener<TKey>( TKey listenToKey, EventHandler<NoneEventArgs> receiverDelegate ) {
			var eventSystem = Get<TKey, NoneEventArgs>();
			eventSystem.RemoveListener( listenToKey, receiverDelegate );
		}

		public static void RaiseEvent<TKey, TEventArgs> ( TKey eventKey ) where TEventArgs : EventArgs, new() {
			Event.RaiseEvent( eventKey, new TEventArgs() );
		}

		public static void RaiseEvent<TKey, TEventArgs>( TKey eventKey, TEventArgs eventArgs ) where TEventArgs : EventArgs, new() {
			var eventSystem = Get<TKey, TEventArgs>();
			eventSystem.RaiseEvent( eventKey, eventArgs );
		}

		public static EventHandler<TEventArgs> AddListener<TKey, TEventArgs> ( TKey listenToKey, EventHandler<TEventArgs> receiverDelegate ) where TEventArgs : EventArgs, new() {
			var eventSystem = Get<TKey, TEventArgs>();
			eventSystem.AddListener( listenToKey, receiverDelegate );
			// Returning the delegate lets a caller keep the exact instance it passed in, which
			// RemoveListener later needs in order to find it.
			return receiverDelegate;
		}

		public static void RemoveListener<TKey, TEventArgs> ( TKey listenToKey, EventHandler<TEventArgs> receiverDelegate ) where TEventArgs : EventArgs, new() {
			var eventSystem = Get<TKey, TEventArgs>();
			eventSystem.RemoveListener( listenToKey, receiverDelegate );
		}

		private static EventSystem<TKey, TEventArgs> Get<TKey, TEventArgs>() where TEventArgs : EventArgs, new() {
			var eventSystem = EventSystem<TKey, TEventArgs>.Get();
			return eventSystem;
		}

		private class EventSystem<TKey, TEventArgs> where TEventArgs : EventArgs, new() {
			private EventSystem() {}

			public static EventSystem<TKey, TEventArgs> Get() {
                // The static lock belongs to the closed generic type, so systems for different key
                // or args types never contend with each other.
                lock( _lock ) {
					if( _instance == null ) {
						_instance = new EventSystem<TKey, TEventArgs>();
					}
					return _instance;
				}
			}

			public void RaiseEvent( TKey eventKey, TEventArgs eventArgs ) {
                lock( _lock ) {
					EventContainer ec;

					// A key that has no listeners has no container, so raising it does nothing.
					if( _events.TryGetValue( eventKey, out ec ) ) {
						ec.RaiseEvent( eventArgs );
					}
				}
			}

			public void AddListener( TKey listenToKey, EventHandler<TEventArgs> receiverDelegate ) {
                lock( _lock ) {
					if( _events.ContainsKey( listenToKey ) == false ) {
						_events[ listenToKey ] = new EventContainer();
					}

					_events[ listenToKey ].AddListener( receiverDelegate );
				}
			}
			public void RemoveListener( TKey listenToKey, EventHandler<TEventArgs> receiverDelegate ) {
                lock( _lock ) {
					// Callers may only remove from a key that currently has listeners; for any
					// other key the dictionary indexer throws KeyNotFoundException.
					_events[ listenToKey ].RemoveListener( receiverDelegate );

					// Dropping empty containers keeps the dictionary count meaningful for
					// DestroyIfEmpty.
					if( _events[ listenToKey ].hasInvokees == false ) {
						_events.Remove( listenToKey );
					}

					DestroyIfEmpty();
				}
			}

			private void DestroyIfEmpty() {
                lock( _lock ) {
					if( _events.Count == 0 ) {
						// Clearing the singleton means the next Get starts empty. Every static
						// entry point calls Get afresh, so no caller keeps the discarded instance.
						_instance = null;
					}
				}
			}

			private static EventSystem<TKey, TEventArgs> _instance;
			private Dictionary<TKey, EventContainer> _events = new Dictionary<TKey, EventContainer>();

			private static object _lock = new object();

			private class EventContainer {
				public EventContainer() {}

				public void AddListener( EventHandler<TEventArgs> listener ) {
					theEvent += listener;
				}

				public void RemoveListener( EventHandler<TEventArgs> listener ) {
					// Delegate removal takes out the last matching occurrence, so a handler that
					// was added twice needs two removals.
					theEvent -= listener;
				}

				public void RaiseEvent( TEventArgs args ) {
					theEvent( this, args );
				}

				public bool hasInvokees {
					get {
						// Once the last handler is removed the event field becomes null, so the
						// null test is what normally reports false.
						return theEvent != null && theEvent.GetInvocationList().Length > 0;
					}
				}

				event EventHandler<TEventArgs> theEvent;
			}
		}
	} 
} 
