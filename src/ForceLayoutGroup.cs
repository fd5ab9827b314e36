/*
 * Implements Unity's ILayoutGroup, doing nothing in either layout pass.
 */
using UnityEngine;
using UnityEngine.UI;

public class ForceLayoutGroup : MonoBehaviour, ILayoutGroup {

	public void SetLayoutHorizontal ()
	{
		
	}

	public void SetLayoutVertical ()
	{
		
	}
}
