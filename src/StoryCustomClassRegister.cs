/*
 * Registers two custom content classes with the story engine under their type names when this
 * object awakes.
 */
using UnityEngine;

public class StoryCustomClassRegister : MonoBehaviour {
	void Awake () {
		Teltedor.CustomContentElement.RegisterCustomClass("InsertClueFromGenericLocal", typeof(InsertClueFromGenericLocal));
		Teltedor.CustomContentElement.RegisterCustomClass("NextHeadingStyle", typeof(NextHeadingStyle));
	}
}
