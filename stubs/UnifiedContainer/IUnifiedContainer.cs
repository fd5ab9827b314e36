// Stands in for IUnifiedContainer<T> (the editor asset that lets the inspector hold a reference to
// an interface): the held object is Result.
using System;

[Serializable]
public abstract class IUnifiedContainer<TResult> where TResult : class
{
	public TResult Result { get; set; }
}
