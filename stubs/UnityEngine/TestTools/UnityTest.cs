// Stand-in for the Unity Test Framework's [UnityTest]: an NUnit test whose IEnumerator is stepped through engine frames.
using System;
using System.Collections;
using System.Collections.Generic;
using NUnit.Framework;
using NUnit.Framework.Interfaces;
using NUnit.Framework.Internal;
using NUnit.Framework.Internal.Builders;
using NUnit.Framework.Internal.Commands;
using UnityEngine.SceneManagement;

namespace UnityEngine.TestTools {
	/// Each `yield return null` is one EngineLoop.RunFrame(); WaitForSeconds runs frames until that much
	/// game time has passed, WaitForSecondsRealtime (and any nested enumerator) is stepped once per frame,
	/// an AsyncOperation or Coroutine runs frames until it is done. The test fails when an error, assert or
	/// exception is logged while it runs, or after ten minutes of simulated time.
	[AttributeUsage( AttributeTargets.Method, AllowMultiple = false, Inherited = false )]
	public class UnityTestAttribute : NUnitAttribute, ISimpleTestBuilder, IImplyFixture, IWrapTestMethod {
		readonly NUnitTestCaseBuilder m_Builder = new NUnitTestCaseBuilder();

		public TestMethod BuildFrom( IMethodInfo method, Test suite ) {
			// The builder turns away a method that returns a value unless a result is expected; the
			// enumerator is this attribute's business, so none is expected once the test is built.
			var parameters = new TestCaseParameters( new object[ 0 ] ) { ExpectedResult = null };
			var test = m_Builder.BuildTestMethod( method, suite, parameters );
			parameters.HasExpectedResult = false;
			return test;
		}

		public TestCommand Wrap( TestCommand command ) {
			return new EnumeratorCommand( (TestMethod)command.Test );
		}

		sealed class EnumeratorCommand : TestCommand {
			const double kTimeoutSeconds = 600;
			readonly TestMethod m_Method;
			string m_Failure;

			public EnumeratorCommand( TestMethod method ) : base( method ) {
				m_Method = method;
			}

			public override TestResult Execute( TestExecutionContext context ) {
				var stack = new Stack<IEnumerator>();
				double start = Time.s_Realtime;
				Application.logMessageReceived += OnLog;
				try {
					var routine = (IEnumerator)m_Method.Method.Invoke( context.TestObject, m_Method.Arguments );
					stack.Push( routine );
					while( stack.Count > 0 ) {
						CheckLog();
						if( Time.s_Realtime - start > kTimeoutSeconds ) {
							Assert.Fail( "The test ran for more than " + kTimeoutSeconds + " seconds of simulated time." );
						}
						var top = stack.Peek();
						if( !top.MoveNext() ) {
							stack.Pop();
							continue;
						}
						var current = top.Current;
						if( current is IEnumerator ) {
							stack.Push( (IEnumerator)current );
						} else if( current is WaitForSeconds ) {
							double until = Time.s_Time + ( (WaitForSeconds)current ).m_Seconds;
							do {
								Frame();
							} while( Time.s_Time < until && Time.s_Realtime - start <= kTimeoutSeconds );
						} else if( current is AsyncOperation ) {
							var operation = (AsyncOperation)current;
							do {
								Frame();
							} while( !operation.isDone && Time.s_Realtime - start <= kTimeoutSeconds );
						} else if( current is Coroutine ) {
							var coroutine = (Coroutine)current;
							while( !coroutine.m_Done && Time.s_Realtime - start <= kTimeoutSeconds ) {
								Frame();
							}
						} else {
							Frame();
						}
					}
					// Scene loads and unloads the test asked for are let through before the next test.
					while( SceneManager.hasPendingOperations && Time.s_Realtime - start <= kTimeoutSeconds ) {
						Frame();
					}
					CheckLog();
					context.CurrentResult.SetResult( ResultState.Success );
				} catch( Exception e ) {
					context.CurrentResult.RecordException( e );
				} finally {
					// An abandoned test still runs its finally blocks.
					while( stack.Count > 0 ) {
						try {
							( stack.Pop() as IDisposable )?.Dispose();
						} catch( Exception ) {
						}
					}
					// The unloads those finally blocks asked for are let through too, so a failed test's scene is gone
					// before the next test.
					while( SceneManager.hasPendingOperations && Time.s_Realtime - start <= kTimeoutSeconds ) {
						EngineLoop.RunFrame();
					}
					Application.logMessageReceived -= OnLog;
				}
				return context.CurrentResult;
			}

			void Frame() {
				EngineLoop.RunFrame();
				CheckLog();
			}

			void OnLog( string condition, string stackTrace, LogType type ) {
				if( ( type == LogType.Error || type == LogType.Exception || type == LogType.Assert ) && m_Failure == null ) {
					m_Failure = type + ": " + condition + "\n" + stackTrace;
				}
			}

			void CheckLog() {
				if( m_Failure != null ) {
					Assert.Fail( "Unhandled log message: " + m_Failure );
				}
			}
		}
	}
}
