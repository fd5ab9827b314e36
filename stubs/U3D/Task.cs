// Stands in for U3D.Threading.Tasks (Task, Task<T>, TaskCompletionSource<T>) of the U3D.Threading
// library: wraps System.Threading.Tasks; RunInMainThread and ContinueInMainThreadWith run their
// action on the engine's main thread at the next frame (UnityEngine.EngineLoop.Post). An exception
// thrown by the action faults the returned task.
using System;
using System.Linq;
using System.Threading.Tasks;

namespace U3D.Threading.Tasks
{
	public class Task
	{
		internal readonly System.Threading.Tasks.Task inner;

		internal Task(System.Threading.Tasks.Task inner)
		{
			this.inner = inner;
		}

		public bool IsCompleted { get { return inner.IsCompleted; } }

		public void Wait()
		{
			inner.Wait();
		}

		public static Task Run(Action action)
		{
			return new Task(System.Threading.Tasks.Task.Run(action));
		}

		public static Task RunInMainThread(Action action)
		{
			return new Task(PostToMainThread(action));
		}

		public static Task WhenAll(params Task[] tasks)
		{
			return new Task(System.Threading.Tasks.Task.WhenAll(tasks.Select(t => t.inner)));
		}

		public Task ContinueWith(Action<Task> action)
		{
			return new Task(inner.ContinueWith(_ => action(this)));
		}

		public Task ContinueInMainThreadWith(Action<Task> action)
		{
			return new Task(inner.ContinueWith(_ => PostToMainThread(() => action(this))).Unwrap());
		}

		internal static System.Threading.Tasks.Task PostToMainThread(Action action)
		{
			var done = new System.Threading.Tasks.TaskCompletionSource<bool>();
			UnityEngine.EngineLoop.Post(() =>
			{
				try
				{
					action();
					done.SetResult(true);
				}
				catch (Exception e)
				{
					done.SetException(e);
				}
			});
			return done.Task;
		}
	}

	public class Task<T> : Task
	{
		internal Task(System.Threading.Tasks.Task<T> inner) : base(inner)
		{
		}

		public T Result { get { return ((System.Threading.Tasks.Task<T>)inner).Result; } }

		public Task ContinueInMainThreadWith(Action<Task<T>> action)
		{
			return new Task(inner.ContinueWith(_ => PostToMainThread(() => action(this))).Unwrap());
		}
	}

	public class TaskCompletionSource<T>
	{
		readonly System.Threading.Tasks.TaskCompletionSource<T> _source = new System.Threading.Tasks.TaskCompletionSource<T>();
		readonly Task<T> _task;

		public TaskCompletionSource()
		{
			_task = new Task<T>(_source.Task);
		}

		public Task<T> Task { get { return _task; } }

		public void SetResult(T result)
		{
			_source.SetResult(result);
		}
	}
}
