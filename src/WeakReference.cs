/// <summary>
/// Holds an object without keeping it alive: Target reads null once the object has been
/// collected. Target can be set again at any time.
/// </summary>
public class WeakReference<T> where T : class {
	public T Target {
		get {
			T target;
			if( _reference != null && _reference.TryGetTarget( out target ) ) {
				return target;
			}
			return null;
		}
		set {
			_reference = value != null ? new System.WeakReference<T>( value ) : null;
		}
	}

	public static implicit operator WeakReference<T>( T target ) {
		return new WeakReference<T> { Target = target };
	}

	System.WeakReference<T> _reference;
}
