/*
 * Shows a sentence as one child object per word, created from wordPrefab, and fades the words in
 * from left to right. A fade front advances by fadeInHorizontalSpeed words per second, and each
 * word's alpha ramps from 0 to 1 across a region fadeRegionWidth words wide. The timing properties
 * convert this front to and from seconds.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

namespace GameViews.Story {
	public class StorySentenceElement: StoryViewElement {
		public GameObject wordPrefab;

		public float fadeInHorizontalSpeed = 10;
		public float fadeRegionWidth = 5;

		public bool pulsing = false;


		public int fontSize {
			get { return _fontSize; }
			set { 
				_fontSize = value;
				if (_wordTextComponents != null) foreach (var text in _wordTextComponents) {
					text.fontSize = value;
				}
			}
		}

		/// <summary>
		/// Gives the seconds until the first word starts to appear. With speed 10 and width 5, an
		/// offset of -15 gives -(-15 + 5) / 10 = 1 s, and the setter inverts the same formula.
		/// </summary>
		public override float fadeStartTime {
			get {
				float index = _fadeWordIndexOffset + fadeRegionWidth;
				return -index / fadeInHorizontalSpeed;
			}
			set {
				float index = -value * fadeInHorizontalSpeed;
				_fadeWordIndexOffset = index - fadeRegionWidth;
			}
		}
		/// <summary>
		/// Gives the word the front has reached, rounded down. Setting 3 with width 5 puts the
		/// offset at -2, so word 3 is the next to start fading.
		/// </summary>
		public int fadeStartWord {
			get {
				return Mathf.FloorToInt(_fadeWordIndexOffset + fadeRegionWidth);
			}
			set {
				_fadeWordIndexOffset = value - fadeRegionWidth;
			}
		}

		public int numberOfWords {
			get {
				return _wordTextComponents.Count;
			}
		}

		/// <summary>
		/// Gives the seconds until the front reaches the word count. For example, 20 words with the
		/// front at index 5 and speed 10 gives 1.5 s, but the last fadeRegionWidth words are still
		/// fading at that point.
		/// </summary>
		public override float fadeCompleteTime {
			get {
				return (_wordTextComponents.Count - (_fadeWordIndexOffset + fadeRegionWidth)) / (fadeInHorizontalSpeed);
			}
		}

		public string text {
			get {
				return _text;
			}
			set {
				if (_text != value) {
					string oldText = _text;
					_text = value;
					name = _text;

					if (oldText != null && oldText.Length > 0 && value.StartsWith(oldText)) {
						// new text == old text + something
						// (think: system replaced [var] with a value, and that didn't work yet when we first added the text)
						string append = value.Substring(oldText.Length);
						AddTextElements(append);
					} else {
						// Any other change, including the first assignment, destroys and recreates
						// every word object at alpha zero.
						RefreshTextElements();
					}
				}
			}
		}

		public override Color color {
			get { return _color; }
			set {
				_color = value;
				if (_wordTextComponents != null) {
					if (value != _prevColor) {
						foreach (var text in _wordTextComponents) {
							text.color = value;
						}
						_prevColor = value;
					}
				}
			}
		}

		/// <summary>
		/// Reports the first word's visibility, which reaches 1 once the front is fadeRegionWidth
		/// words in. Setting it has no effect because the front drives all word alphas.
		/// </summary>
		public override float alpha {
			get {
				float i = _fadeWordIndexOffset + fadeRegionWidth;
				return Mathf.Clamp01(i / fadeRegionWidth);
			}
			set {
				// do nothing
			}
		}


		protected void RefreshTextElements () {
			RemoveTextElements();
			AddTextElements(_text);
		}

		protected void RemoveTextElements () {
			// Only children that have a Text are destroyed. The lists are cleared right away,
			// since Unity destroys the objects at the end of the frame.
			foreach (Transform child in transform) {
				if (child.GetComponent<Text>() != null) {
					Destroy(child.gameObject);
				}
			}

			if (_wordTextComponents != null) {
				_wordTextComponents.Clear();
				_wordCanvasGroups.Clear();
			}
		}

		protected void AddTextElements (string newText) {
			if (_wordTextComponents == null) {
				_wordTextComponents = new List<Text>();
				_wordCanvasGroups = new List<CanvasGroup>();
			}

			// Empty entries are dropped, so runs of spaces never produce empty words.
			var words = newText.Split(" ".ToCharArray(), System.StringSplitOptions.RemoveEmptyEntries);
			foreach (var word in words) {
				GameObject newElement = Instantiate(wordPrefab) as GameObject;
				newElement.name = word;
				var textComponent = newElement.GetComponent<Text>();
				textComponent.color = color;
				textComponent.fontSize = _fontSize;
				textComponent.text = word;

				newElement.transform.SetParent(transform, false);

				// Words that open a rich-text color tag use tutorialFont instead of the prefab's
				// font.
				if (word.StartsWith("<color=")) {
					textComponent.font = tutorialFont;
				}
					
				var canvasGroup = newElement.GetComponent<CanvasGroup>();
				canvasGroup.alpha = 0;
				_wordTextComponents.Add(textComponent);
				_wordCanvasGroups.Add(canvasGroup);
			}
		}


		protected override void Awake ()
		{
			base.Awake();

			if (_text != null && _text.Length > 0) {
				RefreshTextElements();
			}

			_fadeWordIndexOffset = -fadeRegionWidth;	// words start at index 0, so this is effectively 'invisible'

			_animator = GetComponent<Animator>();
		}
			
		protected void Update () {
			_fadeWordIndexOffset += fadeInHorizontalSpeed * Time.deltaTime;
			// Capping the offset at the word count still lets the last words finish fading,
			// because visibility is measured fadeRegionWidth ahead of the offset.
			if (_fadeWordIndexOffset > numberOfWords) {
				_fadeWordIndexOffset = numberOfWords;
			}

			// update colors if necessary
			color = _color;

			for (int i = 0; i < _wordCanvasGroups.Count; i++) {
				CanvasGroup wordCanvasGroup = _wordCanvasGroups[i];

				float index = _fadeWordIndexOffset + fadeRegionWidth;
				float visibility = Mathf.Clamp01((index - i) / fadeRegionWidth);
				wordCanvasGroup.alpha = visibility;
			}

			if (_animator) {
				_animator.SetBool("Pulsing", pulsing);
			}
		}

		public Font tutorialFont;

		public string _text;

		private List<Text> _wordTextComponents;
		private List<CanvasGroup> _wordCanvasGroups;

		private float _fadeWordIndexOffset;

		private int _fontSize;
		private Color _prevColor;

		private Animator _animator;
	}
}
