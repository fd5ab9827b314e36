// Stand-in for the Unity engine's coroutines and the things they can wait on (YieldInstruction, WaitForSeconds, …).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
	public class YieldInstruction {
	}

	public sealed class WaitForSeconds : YieldInstruction {
		internal float m_Seconds;

		public WaitForSeconds( float seconds ) {
			m_Seconds = seconds;
		}
	}

	public sealed class WaitForEndOfFrame : YieldInstruction {
	}

	/// A wait the engine steps like a nested enumerator: it goes on while keepWaiting is true.
	public abstract class CustomYieldInstruction : IEnumerator {
		public abstract bool keepWaiting { get; }

		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public virtual void Reset() { }
	}

	/// Waits on the unscaled clock; the time starts when the wait is first asked about (when yielded).
	public class WaitForSecondsRealtime : CustomYieldInstruction {
		readonly float m_WaitTime;
		double m_WaitUntil = -1;

		public WaitForSecondsRealtime( float time ) {
			m_WaitTime = time;
		}

		public override bool keepWaiting {
			get {
				if( m_WaitUntil < 0 ) {
					m_WaitUntil = Time.s_Realtime + m_WaitTime;
				}
				bool wait = Time.s_Realtime < m_WaitUntil;
				if( !wait ) {
					Reset();
				}
				return wait;
			}
		}

		public override void Reset() {
			m_WaitUntil = -1;
		}
	}

	public class AsyncOperation : YieldInstruction {
		internal bool m_Done;

		public bool isDone { get { return m_Done; } }
	}

	public sealed class Coroutine : YieldInstruction {
		internal readonly MonoBehaviour m_Owner;
		readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
		internal bool m_Done;

		// What the coroutine waits on; it resumes when all of these are met.
		int m_ResumeFrame;
		double m_ResumeTime;
		int m_EndOfFrame = -1;
		Coroutine m_WaitCoroutine;
		AsyncOperation m_WaitOperation;

		internal Coroutine( MonoBehaviour owner, IEnumerator routine ) {
			m_Owner = owner;
			m_Stack.Push( routine );
		}

		internal void Stop() {
			if( m_Done ) {
				return;
			}
			m_Done = true;
			m_Owner.m_Coroutines.Remove( this );
		}

		internal bool IsReadyToResume() {
			return !m_Done
				&& m_EndOfFrame < 0
				&& Time.frameCount >= m_ResumeFrame
				&& Time.s_Time >= m_ResumeTime
				&& ( m_WaitCoroutine == null || m_WaitCoroutine.m_Done )
				&& ( m_WaitOperation == null || m_WaitOperation.m_Done );
		}

		internal bool IsWaitingForThisEndOfFrame() {
			return !m_Done && m_EndOfFrame >= 0 && m_EndOfFrame <= Time.frameCount;
		}

		/// Runs the coroutine up to its next wait (nested enumerators run at once, inside it).
		internal void Step() {
			m_ResumeFrame = 0;
			m_ResumeTime = 0;
			m_EndOfFrame = -1;
			m_WaitCoroutine = null;
			m_WaitOperation = null;
			while( !m_Done ) {
				var top = m_Stack.Peek();
				bool moved;
				try {
					moved = top.MoveNext();
				} catch( Exception e ) {
					Debug.LogException( e, m_Owner );
					Stop();
					return;
				}
				if( m_Done ) {
					return;
				}
				if( !moved ) {
					m_Stack.Pop();
					if( m_Stack.Count == 0 ) {
						Stop();
						return;
					}
					continue;
				}
				var current = top.Current;
				if( current is IEnumerator ) {
					m_Stack.Push( (IEnumerator)current );
					continue;
				}
				m_ResumeFrame = Time.frameCount + 1;
				if( current is WaitForSeconds ) {
					m_ResumeTime = Time.s_Time + ( (WaitForSeconds)current ).m_Seconds;
				} else if( current is WaitForEndOfFrame ) {
					m_EndOfFrame = EngineLoop.inEndOfFrame ? Time.frameCount + 1 : Time.frameCount;
				} else if( current is Coroutine ) {
					m_WaitCoroutine = (Coroutine)current;
					if( m_WaitCoroutine.m_Done ) {
						m_WaitCoroutine = null;
						continue;
					}
					m_ResumeFrame = 0;
				} else if( current is AsyncOperation ) {
					m_WaitOperation = (AsyncOperation)current;
				}
				return;
			}
		}
	}
}
