/*
 * Holds tooltip text and reports, through isValid, whether the tooltip may be shown for its
 * object.
 */
using UnityEngine;
using UnityEngine.UI;

public class TooltipInfo : MonoBehaviour {
	[Multiline]
	public string content;
	public bool buttonMustBeInteractable = true;

	public bool isValid {
		get {
			Button button = GetComponent<Button>();

			// When this flag is off, a missing or disabled Button does not block the tooltip.
			if(buttonMustBeInteractable) {
				if (button == null || !button.interactable || !button.enabled) {
					return false;
				}
			} 
			if (!gameObject.activeInHierarchy) {
				return false;
			}
			if (content.IsNullOrEmpty()) {
				return false;
			}
			return true;
		}
	}
}
