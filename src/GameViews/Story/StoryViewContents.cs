/*
 * Builds and manages the scrolling story text on screen: sentences, headings, choice buttons with
 * dividers between them, and a continue button, all created from prefabs and parented under the
 * scroll contents object. ConfirmContentObjects appends a chunk of content, greying earlier
 * sentences and chaining fade start times so each element begins fading in when the previous one
 * finishes; SetChoices then adds choices timed after the last sentence. AnimateLayout queues
 * layout and scroll animations that Update runs one per frame, while Update also resizes the
 * contents, shows or hides the scroll indicator and handles arrow and number keys. Awake must run
 * first, since nearly every other member uses the objects it looks up. Picking a choice keeps its
 * element alive so the next chunk can turn it into a sentence.
 */
using System;
using System.Text;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace GameViews.Story
{
    
    /// <summary>
    /// Expects a StoryView on the same GameObject and a child hierarchy StoryViewCanvas, StoryView,
    /// StoryViewPanel, ScrollView, ScrollContents, which Awake finds by name.
    /// </summary>
    public class StoryViewContents : MonoBehaviour
    {
        public StorySentenceElement storySentenceElementPrefab;
        public StoryChoiceElement storyChoiceElementPrefab;
        /// <summary>
        /// The divider prefab must carry a StoryViewElement component, because SetChoices sets its
        /// fadeStartTime.
        /// </summary>
        public GameObject storyChoiceDividerElementPrefab;
        public StoryContinueElement storyContinueElementPrefab;
        public StoryHeadingElement headingElementPrefab;
        /// <summary>
        /// Chosen instead of headingElementPrefab when a heading's styleName is "NewspaperTitle";
        /// the next field is used for "NewspaperHeadline".
        /// </summary>
        public StoryHeadingElement newspaperTitlePrefab;
        public StoryHeadingElement newspaperHeadlinePrefab;

        public float panelGrowthPixelsPerSecond = 300f;
        /// <summary>
        /// Seconds added after the last sentence's fade before the first choice appears, divided by
        /// textSpeedMultiplier: 3 with a multiplier of 2 gives 1.5.
        /// </summary>
        public float pauseBeforeChoices = 3f;

        /// <summary>
        /// Replaces timings with fixed fast values: horizontal fade speed 200, continue fade 0.01
        /// with no delay, no pause before choices and layout animations scaled by 0.1.
        /// </summary>
        public bool debugFastMode = false;

        /// <summary>
        /// Flow elements in display order, including a picked choice once it has been morphed into
        /// a sentence; its last entry is treated as the element preceding new content.
        /// </summary>
        protected List<StoryViewElement> _contentFlowElements = new List<StoryViewElement>();
        /// <summary>
        /// Choices in index order, so a position here equals the index passed to OnChoiceSelected
        /// and the number key minus one.
        /// </summary>
        protected IList<StoryChoiceElement> _contentChoiceElements = new List<StoryChoiceElement>();
        protected IList<GameObject> _contentChoiceDividers = new List<GameObject>();

        protected StoryView _storyView;

        protected StoryContinueElement _storyContinueElement;

        protected GameObject _storyViewPanelObj;

        protected StoryViewPanelLayoutSelfController _panelLayoutController;

        protected ScrollRect _scrollRect;
        protected GameObject _scrollContentsObj;
        protected AnimatableRect _animatableContents;
        protected ScrollIndicator _scrollIndicator;
        protected StoryTextLayoutController _textLayoutController;

        /// <summary>
        /// Set by OnChoiceSelected; RemoveChoices spares this element so ConfirmContentObjects can
        /// morph it into the next sentence.
        /// </summary>
        protected StoryChoiceElement _lastPickedChoiceElement;

        /// <summary>
        /// Time.time of the latest Clear, content chunk or choice set; Update shows the scroll
        /// indicator once 3 seconds have passed since then, even while content is still animating.
        /// </summary>
        protected float _timeLastContentAdded;

        public StoryView storyView
        {
            get
            {
                return _storyView;
            }
        }

        /// <summary>
        /// Copied onto each choice's sentence element when choices are created; changing it later
        /// leaves existing choices as they are.
        /// </summary>
        public bool pulseChoices { get; set; }

        public int fontSize { get; set; }

        /// <summary>
        /// Applied to sentences, headings and the continue button at creation; a grayscale above
        /// 0.5 switches the continue button to its dark skin.
        /// </summary>
        public Color color { get; set; }

        /// <summary>
        /// Read from PlayerPrefs on every access and 1 when the key is absent; a larger value means
        /// faster text, as durations are divided by it and horizontal fade speeds multiplied by it.
        /// </summary>
        public float textSpeedMultiplier
        {
            get
            {
                if(!PlayerPrefs.HasKey(global::GameViews.Settings.Impl.TextSpeedSlider.kTextSpeedPlayerPrefName))
                    return 1f;
                return PlayerPrefs.GetFloat(global::GameViews.Settings.Impl.TextSpeedSlider.kTextSpeedPlayerPrefName);
            }
        }

        /// <summary>
        /// Destroys every flow element, choice, divider and the continue button, forgets the picked
        /// choice and puts the contents back at the top.
        /// </summary>
        public void Clear()
        {
            // Clear story content

            foreach(StoryViewElement storyViewElement in _contentFlowElements)
            {
                Destroy(storyViewElement.gameObject);
            }
            _contentFlowElements.Clear();

            RemoveChoices();

            if(_storyContinueElement != null)
            {
                Destroy(_storyContinueElement.gameObject);
                _storyContinueElement = null;
            }

            _lastPickedChoiceElement = null;

            // Scroll back up

            RectTransform scrollContentRect = (RectTransform)_scrollContentsObj.transform;
            // Zeroing the size and position scrolls to the top; Update's RefreshContentHeight sets
            // the real height again on the next frame.
            scrollContentRect.sizeDelta = Vector2.zero;
            scrollContentRect.anchoredPosition = Vector2.zero;
            _timeLastContentAdded = Time.time;
        }

        /// <summary>
        /// Creates the continue button, parents it under the scroll contents, times its fade and
        /// selects it so keyboard input reaches it.
        /// </summary>
        public void AddContinueButton()
        {
            StoryViewElement lastStoryViewElement = this.lastStoryViewElement;

            _storyContinueElement = Instantiate<StoryContinueElement>(storyContinueElementPrefab);
            _storyContinueElement.color = color;
            _storyContinueElement.useDarkSkin = color.grayscale > 0.5f;
            _storyContinueElement.storyViewContents = this;
            _storyContinueElement.transform.SetParentKeepingLocalTransform(_scrollContentsObj.transform);

            if(debugFastMode)
            {
                _storyContinueElement.simpleFadeDuration = 0.01f;
                _storyContinueElement.additionalDelay = 0f;
            }
            else
            {
                // Scales the prefab's own timings: an additionalDelay of 1 with a multiplier of 2
                // becomes 0.5.
                _storyContinueElement.simpleFadeDuration /= textSpeedMultiplier;
                _storyContinueElement.additionalDelay /= textSpeedMultiplier;
            }

            // The button starts fading once the last element's fade completes plus the delay, e.g.
            // 4 plus 0.5 gives 4.5; with no content the prefab's fadeStartTime stays.
            if (lastStoryViewElement)
            {
                _storyContinueElement.fadeStartTime = lastStoryViewElement.fadeCompleteTime + _storyContinueElement.additionalDelay;
            }

            // Make button actually selected, despite it being hidden, to keep keyboard interaction in sync with UI
            if(EventSystem.current != null)
            {
                EventSystem.current.SetSelectedGameObject(_storyContinueElement.gameObject);
            }
        }

        /// <summary>
        /// Returns the sentence element of the last choice when choices exist, otherwise the last
        /// flow element, otherwise null.
        /// </summary>
        protected StoryViewElement lastStoryViewElement
        {
            get
            {
                StoryViewElement lastStoryViewElement = null;

                if(_contentChoiceElements.Count > 0)
                {
                    lastStoryViewElement = _contentChoiceElements.Last().sentenceElement;
                }
                else if(_contentFlowElements.Count > 0)
                {
                    lastStoryViewElement = _contentFlowElements.Last();
                }

                return lastStoryViewElement;
            }
        }

        /// <summary>
        /// True while the last element is still below 0.8 alpha; Update uses it to keep the scroll
        /// indicator hidden during fades.
        /// </summary>
        protected bool isContentTransisioning
        {
            get
            {
                // Yeah, this hardcoded alpha is hacky...
                StoryViewElement lastStoryViewElement = this.lastStoryViewElement;
                if(lastStoryViewElement)
                {
                    return lastStoryViewElement.alpha < 0.8f;
                }

                return false;
            }
        }

        public void OnContinueSelected()
        {
            // Global event with no payload; StoryViewTester listens for it to restart its story.
            DynamicEvent.Raise("StoryViewDidComplete");
        }

        public void OnScrollIndicatorClicked()
        {
            // Passing true scrolls all the way to the bottom rather than to the latest content.
            AnimateLayout(true);
        }

        /// <summary>
        /// Appends one chunk of strings and StoryHeading objects; contentObjects is modified when
        /// its first string is absorbed by a morphed choice, and startingInline false makes the
        /// first new sentence open a paragraph.
        /// </summary>
        public void ConfirmContentObjects(IList<object> contentObjects, bool startingInline)
        {
            // First, handle ephemeral elements from previous chunk

            Color greyish = new Color(0.6f, 0.6f, 0.6f, 1f);
            // Earlier sentences turn grey and are marked confirmed, other elements drop to 0.8
            // alpha; this happens even when the chunk is empty.
            foreach (var storyViewElement in _contentFlowElements)
            {
                var sentenceElement = storyViewElement as StorySentenceElement;
                if (sentenceElement != null)
                {
                    sentenceElement.color = greyish;
                    var layoutController = sentenceElement.GetComponent<SentenceLayoutController>();
                    layoutController.confirmed = true;
                }
                else
                {
                    storyViewElement.alpha = 0.8f;
                }
            }

            if (contentObjects.Count == 0)
                return;

            // Next, handle first content object, in case it's a sentence that we got ahead of time from a choice.
            // If so, morph the choice into the sentence. 
            object firstContentObject = contentObjects[0];
            // Start of the fade chain: the morphed sentence's fadeCompleteTime when a choice is
            // morphed, otherwise 0.
            float prevFadeCompleteTime = 0f;

            // Morphing applies only when a choice was picked and the chunk opens with a string;
            // the element stays in place, loses its indent and joins the flow list, so later
            // chunks grey it, currentFlowText includes it and Clear destroys it.
            if (_lastPickedChoiceElement != null && firstContentObject is String)
            {
                string sentenceString = (String)firstContentObject;
                
                var layoutController = _lastPickedChoiceElement.GetComponent<SentenceLayoutController>();

                _lastPickedChoiceElement.MorphToSentence(sentenceString);
                prevFadeCompleteTime = _lastPickedChoiceElement.sentenceElement.fadeCompleteTime;

                layoutController.indent = 0f;
                layoutController.startsNewParagraph = !startingInline;

                contentObjects.RemoveAt(0);
                _contentFlowElements.Add(_lastPickedChoiceElement.GetComponent<StoryViewElement>());
            }
            else
            {
                // When the chunk opens with something else, the picked choice is forgotten so it
                // cannot be morphed by a later chunk.
                _lastPickedChoiceElement = null;
            }

            // Handle remainder
            if (contentObjects.Count > 0)
            {
                // Passed on so ViewsFromContentObjects can let the first new sentence continue the
                // paragraph of a preceding sentence.
                StoryViewElement prevContentElem = null;
                if (_contentFlowElements.Count > 0)
                {
                    prevContentElem = _contentFlowElements.Last();
                }

                IList<StoryViewElement> newContentElems = ViewsFromContentObjects(contentObjects, prevContentElem);

                int elemIndex = 0;
                foreach (var newContentElem in newContentElems)
                {
                    var elem = newContentElem;
                    if (elem)
                    {
                        // Unless the chunk continues inline, a first element that is a sentence
                        // always opens a paragraph, overriding the continuation rule.
                        if (!startingInline && elemIndex == 0 && elem is StorySentenceElement)
                        {
                            elem.GetComponent<SentenceLayoutController>().startsNewParagraph = true;
                        }

                        // Chains fades: if the previous element completes at 2.0, this one starts
                        // at 2.0 and its own fadeCompleteTime becomes the next element's start.
                        elem.fadeStartTime = prevFadeCompleteTime;
                        prevFadeCompleteTime = elem.fadeCompleteTime;
                    }
                    _contentFlowElements.Add(newContentElem);
                    elemIndex++;
                }
            }

            _timeLastContentAdded = Time.time;
        }

        /// <summary>
        /// optionsAreInline runs parallel to choices and needs an entry for each; inline options
        /// get a "... " prefix, so ["go","stay"] with [true,false] becomes ["... go","stay"], and
        /// choices count as inline only when every option is.
        /// </summary>
        public void SetChoices(IList<string> choices, bool[] optionsAreInline)
        {
            RemoveChoices();
            // After RemoveChoices, a null or empty list leaves no choices and no continue button,
            // and choicesAreInline keeps its previous value.
            if (choices == null || choices.Count == 0)
                return;

            // First, check if all choices are inline, in which case we'll display them as part of the flow, not as a choice "bag"
            bool allOptionsAreInline = true;
            IList<string> actualChoicesToSet = new List<string>(choices.Count);
            for (int choiceIndex = 0; choiceIndex < choices.Count; choiceIndex++)
            {
                var choiceString = choices[choiceIndex];
                if (optionsAreInline[choiceIndex])
                {
                    choiceString = "... " + choiceString;
                }
                else
                {
                    allOptionsAreInline = false;
                }
                actualChoicesToSet.Add(choiceString);
            }

            SetChoices(actualChoicesToSet);
            _textLayoutController.choicesAreInline = allOptionsAreInline;
        }

        /// <summary>
        /// Destroys all choices except the picked one, all dividers and the continue button.
        /// </summary>
        public void RemoveChoices()
        {
            foreach(var choiceElement in _contentChoiceElements)
            {
                if(choiceElement != _lastPickedChoiceElement)
                {
                    // Detaching first takes the objects out of the layout at once, since Destroy
                    // only takes effect at the end of the frame.
                    choiceElement.transform.SetParent(null);
                    Destroy(choiceElement.gameObject);
                }
            }
            _contentChoiceElements.Clear();

            foreach(GameObject dividerObj in _contentChoiceDividers)
            {
                dividerObj.transform.SetParent(null);
                Destroy(dividerObj);
            }
            _contentChoiceDividers.Clear();

            if(_storyContinueElement != null)
            {
                Destroy(_storyContinueElement.gameObject);
                _storyContinueElement = null;
            }
        }

        public void OnChoiceSelected(int choiceIndex)
        {
            // Remembered before forwarding, so the element survives the RemoveChoices that new
            // content brings and can be morphed.
            _lastPickedChoiceElement = _contentChoiceElements[choiceIndex];

            storyView.OnChoiceSelected(choiceIndex);
        }

        /// <summary>
        /// Flow text and choice text joined by a newline, which appears only when both are
        /// non-empty.
        /// </summary>
        public string currentText
        {
            get
            {
                string flowText = currentFlowText;
                string choiceText = currentChoiceText;
                string separatorText = !String.IsNullOrEmpty(flowText) 
                    && !String.IsNullOrEmpty(choiceText) ? "\n" : String.Empty;
                return flowText + separatorText + choiceText;
            }
        }

        /// <summary>
        /// Sentence texts joined by newlines, skipping headings and empty sentences.
        /// </summary>
        public string currentFlowText
        {
            get
            {
                bool insertBreak = false;
                StringBuilder textStringBuilder = new StringBuilder();
                foreach (var viewElement in _contentFlowElements)
                {
                    var sentenceElement = viewElement as StorySentenceElement;
                    if (sentenceElement != null)
                    {
                        string text = sentenceElement.text;
                        if (!String.IsNullOrEmpty(text))
                        {
                            if (insertBreak)
                            {
                                textStringBuilder.Append("\n");
                            }
                            textStringBuilder.Append(sentenceElement.text);
                            insertBreak = true;
                        }
                    }
                }

                return textStringBuilder.ToString();
            }
        }

        /// <summary>
        /// Each choice is prefixed with a space and separated by newlines: choices "A" and "B" give
        /// " A\n B".
        /// </summary>
        public string currentChoiceText
        {
            get
            {
                bool insertBreak = false;
                StringBuilder textStringBuilder = new StringBuilder();
                foreach (var choiceElement in _contentChoiceElements)
                {
                    if (choiceElement != null)
                    {
                        if (insertBreak)
                        {
                            textStringBuilder.Append("\n");
                        }

                        textStringBuilder.Append(" " + choiceElement.sentenceElement.text);
                        insertBreak = true;
                    }
                }

                return textStringBuilder.ToString();
            }
        }

        /// <summary>
        /// Turns strings into sentences and StoryHeading objects into headings, ignoring other
        /// types; every sentence opens a paragraph except when it is the very first object and
        /// prevContentObj is a sentence, so a heading then a string still opens one.
        /// </summary>
        protected IList<StoryViewElement> ViewsFromContentObjects(IList<object> contentObjects, object prevContentObj)
        {
            List<StoryViewElement> contentViewElements = new List<StoryViewElement>();

            bool firstObject = true;
            foreach (object contentObj in contentObjects)
            {
                var contentString = contentObj as string;
                if (contentString != null)
                {
                    StorySentenceElement sentenceElement = ViewFromContentString(contentString);
                    
                    if (!firstObject || prevContentObj == null || !(prevContentObj is StorySentenceElement))
                    {
                        sentenceElement.GetComponent<SentenceLayoutController>().startsNewParagraph = true;
                    }

                    contentViewElements.Add(sentenceElement);
                }

                var heading = contentObj as StoryHeading;
                if (heading != null)
                {
                    StoryHeadingElement headingPrefab = this.headingElementPrefab;

                    if (heading.styleName == "NewspaperTitle")
                    {
                        headingPrefab = this.newspaperTitlePrefab;
                    }
                    else if (heading.styleName == "NewspaperHeadline")
                    {
                        headingPrefab = this.newspaperHeadlinePrefab;
                    }

                    StoryHeadingElement headingElement = Instantiate<StoryHeadingElement>(headingPrefab);
                    // Prefabs without a text component keep their own text.
                    if (headingElement.textComponent)
                    {
                        headingElement.textComponent.text = heading.text;
                    }
                    headingElement.color = color;
                    headingElement.transform.SetParentKeepingLocalTransform(_scrollContentsObj.transform);

                    contentViewElements.Add(headingElement);
                }

                firstObject = false;
            }

            return contentViewElements;
        }

        /// <summary>
        /// Creates one sentence under the scroll contents; its horizontal fade speed is multiplied
        /// by the text speed, so 100 with a multiplier of 1.5 becomes 150.
        /// </summary>
        protected StorySentenceElement ViewFromContentString(string contentString)
        {
            StorySentenceElement sentenceElement = Instantiate<StorySentenceElement>(storySentenceElementPrefab);
            sentenceElement.fontSize = fontSize;
            sentenceElement.color = color;
            sentenceElement.text = contentString;
            sentenceElement.transform.SetParentKeepingLocalTransform(_scrollContentsObj.transform);
            if (debugFastMode)
            {
                sentenceElement.fadeInHorizontalSpeed = 200f;
            }
            else
            {
                sentenceElement.fadeInHorizontalSpeed *= textSpeedMultiplier;
            }

            return sentenceElement;
        }

        /// <summary>
        /// The first choice starts after the last sentence completes plus the pause: completion at
        /// 10 with a pause of 3 starts it at 13, or at 10 in debugFastMode; each later choice and
        /// divider starts when the previous choice completes.
        /// </summary>
        protected void SetChoices(IList<string> choices)
        {
            float prevFadeCompleteTime = debugFastMode ? 0f : pauseBeforeChoices / textSpeedMultiplier;
            StorySentenceElement lastSentenceElement = (StorySentenceElement)_contentFlowElements.FindLast(
                delegate (StoryViewElement elem) {
                    return elem is StorySentenceElement;
                }
            );
            if (lastSentenceElement != null)
            {
                prevFadeCompleteTime += lastSentenceElement.fadeCompleteTime;
            }
            int choicesCount = choices.Count;
            for (int i = 0; i < choicesCount; i++)
            {
                var choiceString = choices[i];
                StoryChoiceElement choiceElement = ViewFromChoiceString(choiceString, i);
                choiceElement.sentenceElement.fadeStartTime = prevFadeCompleteTime;
                choiceElement.sentenceElement.pulsing = pulseChoices;
                if (debugFastMode)
                {
                    choiceElement.sentenceElement.fadeInHorizontalSpeed = 200f;
                }
                else
                {
                    choiceElement.sentenceElement.fadeInHorizontalSpeed *= textSpeedMultiplier;
                }
                prevFadeCompleteTime = choiceElement.sentenceElement.fadeCompleteTime;
                _contentChoiceElements.Add(choiceElement);

                // Dividers go only between choices, so n choices get n minus one dividers, each
                // starting with the choice after it.
                if (i < choicesCount - 1)
                {
                    GameObject dividerObj = Instantiate<GameObject>(storyChoiceDividerElementPrefab);
                    dividerObj.transform.SetParentKeepingLocalTransform(_scrollContentsObj.transform);
                    dividerObj.GetComponent<StoryViewElement>().fadeStartTime = prevFadeCompleteTime;
                    _contentChoiceDividers.Add(dividerObj);
                }
            }

            _timeLastContentAdded = Time.time;
        }

        protected StoryChoiceElement ViewFromChoiceString(string choiceString, int choiceIndex)
        {
            StoryChoiceElement choiceElement = Instantiate<StoryChoiceElement>(storyChoiceElementPrefab);
            choiceElement.storyViewContents = this;
            // Choices take the font size but not the color.
            choiceElement.sentenceElement.fontSize = fontSize;
            choiceElement.sentenceElement.text = choiceString;
            choiceElement.choiceIndex = choiceIndex;
            choiceElement.transform.SetParentKeepingLocalTransform(_scrollContentsObj.transform);

            return choiceElement;
        }

        /// <summary>
        /// Looks up by name the objects every other member relies on, so it must run before any
        /// content is added.
        /// </summary>
        protected void Awake()
        {
            _storyView = GetComponent<StoryView>();

            GameObject storyViewCanvasObj = gameObject.FindChildWithName("StoryViewCanvas");
            GameObject storyViewObj = storyViewCanvasObj.FindChildWithName("StoryView");
            _storyViewPanelObj = storyViewObj.FindChildWithName("StoryViewPanel");

            GameObject scrollViewObj = _storyViewPanelObj.FindChildWithName("ScrollView");
            _scrollRect = scrollViewObj.GetComponent<ScrollRect>();
            _scrollContentsObj = scrollViewObj.FindChildWithName("ScrollContents");
            _animatableContents = _scrollContentsObj.GetComponent<AnimatableRect>();
            _scrollIndicator = _storyViewPanelObj.GetComponentInChildren<ScrollIndicator>();
            _panelLayoutController = _storyViewPanelObj.GetComponent<StoryViewPanelLayoutSelfController>();

            _textLayoutController = _scrollContentsObj.GetComponent<StoryTextLayoutController>();
        }

        /// <summary>
        /// Created on first use and drained first in, first out, one action per Update.
        /// </summary>
        protected List<Action> _actionQueue;

        protected void Defer(Action action)
        {
            if (_actionQueue == null)
            {
                _actionQueue = new List<Action>();
            }

            _actionQueue.Add(action);
        }
        
        /// <summary>
        /// Text layout animation lasting 1 second divided by the text speed: 0.5 seconds at a
        /// multiplier of 2, 0.1 in debugFastMode.
        /// </summary>
        protected void AnimateTextLayout()
        {
            float speedSlowdown = debugFastMode ? 0.1f : 1f / textSpeedMultiplier;

            float animateDuration = 1f * speedSlowdown;
            _textLayoutController.AnimateLayout(animateDuration);
        }
        
        /// <summary>
        /// Chooses a scroll target, the bottom when forced, otherwise the latest content position
        /// clamped into range, then animates scroll and panel growth together over the same
        /// duration.
        /// </summary>
        protected void AutoScrollAndExpandPanel(bool forceToBottom)
        {
            float speedSlowdown = debugFastMode ? 0.1f : 1f / textSpeedMultiplier;

            // Layout is refreshed first so the min height read next reflects the newest content.
            _textLayoutController.ForceRefreshLayout();

            var contentsTransform = _textLayoutController.transform as RectTransform;
            float contentsHeight = LayoutUtility.GetMinHeight(contentsTransform);

            float visibleViewportHeight = _panelLayoutController.ScrollViewTargetHeight();
            float maxScrollY = contentsHeight - visibleViewportHeight;
            float targetScrollY;
            if (forceToBottom)
            {
                targetScrollY = maxScrollY;
            }
            else
            {
                // latestContentY is negated to turn the content position into a scroll offset.
                targetScrollY = Mathf.Clamp(-_textLayoutController.latestContentY, 0f, maxScrollY);
            }

            RectTransform contentsRectTransform = _scrollContentsObj.transform as RectTransform;
            float currScrollY = contentsRectTransform.anchoredPosition.y;
            float scrollYDiff = Mathf.Abs(targetScrollY - currScrollY);

            float minAnimationDuration = 0.50f;
            float maxAnimationDuration = 2.0f;
            float scrollPixelsPerSecond = 400f;
            // Half a second plus one second per 400 pixels, clamped to 0.5 to 2: a 400 pixel move
            // takes 1.5 seconds, 1000 pixels would take 3 and is cut to 2.
            float animationDuration = Mathf.Clamp(minAnimationDuration + (scrollYDiff / scrollPixelsPerSecond), minAnimationDuration, maxAnimationDuration);

            // Slow down whole animation based on text speed preference
            animationDuration *= speedSlowdown;
            
            // Just pop scroll once it actually happens, since because we're using our own animation, built-in smoothing is actually harmful.
            _animatableContents.Animate(animationDuration, () => {
                contentsRectTransform.anchoredPosition = new Vector2(0, targetScrollY);
                RefreshContentHeight();
            }, () => {

                // Avoid scroll overshooting after we're done
                _scrollRect.enabled = true;
            });

            // The panel grows over the same duration, so scroll and expansion finish together.
            _panelLayoutController.AnimateExpansion(animationDuration);
        }

        /// <summary>
        /// Disables the ScrollRect, forces a canvas update and queues the text layout and scroll
        /// steps so each runs on its own later frame, text layout before scrolling.
        /// </summary>
        public void AnimateLayout(bool forceScrollToVeryBottom)
        {
            // Prevent scroll overshooting, but react to touch right away
            _scrollRect.enabled = false;

            // First, cause an immediate layout refresh, since we NEED to know how to scroll!
            Canvas.ForceUpdateCanvases();

            // Now, defer the animation, because we're still mid-update-loop, so it would get clobbered
            Defer(AnimateTextLayout);
            Defer(AnimateTextLayout);
            Defer(() => AutoScrollAndExpandPanel(forceScrollToVeryBottom));
        }
        
        /// <summary>
        /// Copies the layout controller's min height onto the scroll contents so the ScrollRect
        /// knows how far it can scroll; Update and the scroll animation both call it.
        /// </summary>
        protected void RefreshContentHeight()
        {
            RectTransform contentsTransform = _textLayoutController.transform as RectTransform;
            float contentsHeight = LayoutUtility.GetMinHeight(contentsTransform);
            RectTransform contentsRectTransform = _scrollContentsObj.transform as RectTransform;
            Vector2 contentsSize = contentsRectTransform.sizeDelta;
            contentsSize.y = contentsHeight;
            contentsRectTransform.sizeDelta = contentsSize;
        }

        public void Update()
        {
            RefreshContentHeight();

            // Execute deferred animatiom action (only one per frame to prevent overlap!)
            if (_actionQueue != null && _actionQueue.Count > 0)
            {
                Action queuedAction = _actionQueue[0];
                _actionQueue.RemoveAt(0);
                queuedAction();
            }

            // Shows the indicator when over 10 pixels can be scrolled, the view is more than 10
            // pixels above the bottom and content has settled or 3 seconds have passed; with 500
            // scrollable pixels the position must exceed 0.02.
            bool isStillUpdating = _animatableContents.animating || isContentTransisioning;
            var maxScrollableDistance = ScrollRectX.GetScrollableDistance(_scrollRect);
            float scrollableHeight = maxScrollableDistance.y;
            bool scrollIndicatorVisible = scrollableHeight > 10f
                && _scrollRect.verticalNormalizedPosition > 10f / scrollableHeight
                && (!isStillUpdating || timeSinceLastContentAdded > 3f);
            _scrollIndicator.visible = scrollIndicatorVisible;

            // Hacks to update selection on up/down
            if (EventSystem.current != null)
            {
                // When choices exist but none is selected, Down selects the first choice and Up
                // the last.
                if (Input.GetKeyUp(KeyCode.DownArrow) || Input.GetKeyUp(KeyCode.UpArrow))
                {
                    GameObject currSelectedObject = EventSystem.current.currentSelectedGameObject;
                    if (_contentChoiceElements.Count > 0
                        && (currSelectedObject == null || currSelectedObject.GetComponent<StoryChoiceElement>() == null))

                    {
                        if (_contentChoiceElements.Count > 0)
                        {
                            int choiceIndex = Input.GetKeyUp(KeyCode.DownArrow) ? 0 : _contentChoiceElements.Count - 1;
                            EventSystem.current.SetSelectedGameObject(_contentChoiceElements[choiceIndex].gameObject);
                        }
                    }
                }
            }

            // Keyboard shortcuts for selecting choices
            for (int keyNum = 1; keyNum <= _contentChoiceElements.Count; keyNum++)
            {
                if (Input.GetKeyUp(keyNum.ToString()))
                {
                    int choiceIndex = keyNum - 1;
                    OnChoiceSelected(choiceIndex);
                }
            }
        }

        protected RectTransform scrollContentsRect
        {
            get
            {
                return _scrollContentsObj.transform as RectTransform;
            }
        }

        /// <summary>
        /// Seconds since content was last added or cleared.
        /// </summary>
        protected float timeSinceLastContentAdded
        {
            get
            {
                return Time.time - _timeLastContentAdded;
            }
        }
    }
}
