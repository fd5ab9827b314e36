using UnityEngine;

public static class AnimatorExtensions {
	/// <summary>
	/// True when no layer is in a transition and every layer's current state has played to its end
	/// (normalized time 1 or more).
	/// </summary>
	public static bool AreAllAnimationsFinishedOnAllLayers( this Animator animator ) {
		for( var layer = 0; layer < animator.layerCount; ++layer ) {
			if( animator.IsInTransition( layer ) || animator.GetCurrentAnimatorStateInfo( layer ).normalizedTime < 1f ) {
				return false;
			}
		}
		return true;
	}
}
