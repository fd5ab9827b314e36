/*
 * A clickable story choice that reports its index to the story contents when clicked. Afterwards
 * it can turn into an ordinary sentence by stripping its animator, button, trigger and image
 * components.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GameViews.Story {
	public class StoryChoiceElement : MonoBehaviour {
		public StoryViewContents storyViewContents;
		public Color colorAfterChoosing;

		public StorySentenceElement sentenceElement {
			get { return _sentenceElement; }
		}
		public int choiceIndex {
			get { return _choiceIndex; }
			set { _choiceIndex = value; }
		}

		public void OnClicked () {
			if (_sentenceElement.alpha > 0.8f) {	// only clickable when visible
				storyViewContents.OnChoiceSelected(choiceIndex);
			}
		}

		public void MorphToSentence (string newSentence)
		{
			var animator = base.GetComponent<Animator>();
			animator.enabled = false;
			Destroy(animator);

			// The fade front is placed at the old word count. Each retained word i shows (old
			// count - i) / fadeRegionWidth of its alpha, and the new words fade in after them.
			int wordsToRetain = sentenceElement.numberOfWords;
			sentenceElement.color = colorAfterChoosing;
			sentenceElement.text = newSentence;
			sentenceElement.fadeStartWord = wordsToRetain;

			Destroy(base.GetComponent<Button>());
			Destroy(base.GetComponent<UnityEngine.EventSystems.EventTrigger>());
			Destroy(base.GetComponent<Image>());
			// This component is destroyed last, so the choice stops responding to clicks while its
			// sentence element stays and keeps fading.
			Destroy(this);
		}

		private StorySentenceElement _sentenceElement;
		private int _choiceIndex = -1;

		void Awake ()
		{
			_sentenceElement = GetComponent<StorySentenceElement>();
		}
	}
}
