using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using GameViews.Story;
using Game;

//this class is attached to the "TextLayout" game object at the top of the scroll view panel hierarchy. it eventually positions child sentences in sentencelayout.cs, and it is also in charge of logic that lays out/shifts choice cards and sentences
public class StoryTextLayoutController : LayoutGroup
{
  public float paragraphIndent = 30f;
  public float paragraphSpacing = 5f;
  public float maxIndentProportion = 0.55f;

  private bool _pixelEdgeAlignment;
  private float _lastLayoutWidth, _lastLayoutHeight;
  private bool _lastLayoutPositionedChildren;
  private Vector2 _lastLayoutScreenSize;
  private float _lastHorizontalLayoutWidth;
  private RectTransform _parentScrollRect;
  private List<Component> _layoutChildren;

  public bool choicesAreInline { get; set; }
  /// <summary>
  /// Returns the bottom offset of the first choice, or the top offset of the first unconfirmed
  /// sentence, whichever comes first in child order. Returns 0 when there is neither.
  /// </summary>
  public float latestContentY {
    get {
      if (_layoutChildren == null) { return 0f; }

      foreach (var child in _layoutChildren) {
        if (child is StoryChoiceElement) {
          // ... this class has already calculated its position, so just return its offset
          var rt = child.transform as RectTransform;
          return rt.offsetMin.y;
        }
        var sentence = child as SentenceLayoutController;
        if (sentence && !sentence.confirmed) {
          var rt = child.transform as RectTransform;
          return rt.offsetMax.y;
        }
      }
      return 0f;
    }
  }

  public bool pixelEdgeAlignment {
    get { return _pixelEdgeAlignment; }
    set {
      _pixelEdgeAlignment = value;
      // Choices get the value too, through the SentenceLayoutController on the same object.
      IterateSentenceLayouts(s => s.pixelEdgeAlignment = value);
    }
  }

  protected override void Awake() {
    _parentScrollRect = transform.parent as RectTransform;
  }

  public void AnimateLayout(float duration) {
    PerformLayoutVerticalAnimated(true, duration);
  }

  /// <summary>
  /// Horizontal input is left as the base computes it. Only SetLayoutHorizontal below does
  /// horizontal work here.
  /// </summary>
  public override void CalculateLayoutInputHorizontal() {
    base.CalculateLayoutInputHorizontal();

    // input doesn't depend on std rules, too many depend on us, so do nothing here
  }

  public override void CalculateLayoutInputVertical() {
    PerformLayoutVerticalAnimated(false, 0f);
  }

  public override void SetLayoutHorizontal() {
    if (_layoutChildren == null) { return; }

    // Non-choice children are only re-spanned when the width has changed since the last horizontal
    // pass.
    if (_lastHorizontalLayoutWidth != rectTransform.rect.size.x) {
      float childWidth = rectTransform.rect.size.x;

      foreach (var child in _layoutChildren) {
        // choices depend on our rect and the wider system to decide their actual arrangement, so skip
        if (child is StoryChoiceElement) { continue; }

        var rt = child.transform as RectTransform;

        // Every non-choice child spans the full width starting at x = 0.
        SetChildAlongAxis(rt, 0, 0f, childWidth);
      }

      _lastHorizontalLayoutWidth = rectTransform.rect.size.x;
    }
  }

  public override void SetLayoutVertical() {
    PerformLayoutVerticalAnimated(true, 0f);
  }

  public void Update() {
    UpdateScrollChildDeactivations();
  }

  public void ForceRefreshLayout() {
    ResetCachedLayout();
    IterateSentenceLayouts(s => s.ResetCachedLayout());
    LayoutRebuilder.MarkLayoutForRebuild(transform as RectTransform);
  }

  //hide sentence views that are no longer visible. onscreen child rendering code doesn't scale well
  private void UpdateScrollChildDeactivations() {
    if (_layoutChildren == null) { return; }

    //our bottom screen y position is (the negative of) our anchoredPosition.y...
    float viewBottomY = -rectTransform.anchoredPosition.y, viewTopY = viewBottomY - _parentScrollRect.rect.size.y;

    foreach (var child in _layoutChildren) {
      var sentence = child as SentenceLayoutController;
      //only deactivate sentences (not choices), and only if they're confirmed (not partial or in legacy mode)
      if (sentence == null || !sentence.confirmed) { continue; }

      var rt = sentence.transform as RectTransform;

      // game objects should be visible if they intersect the scrollview viewing rect at all
      bool visible = true;
      // A sentence is hidden only when it lies wholly outside the band between viewTopY and
      // viewBottomY. Any overlap keeps it active.
      var top = rt.anchoredPosition.y;
      var bottom = top - rt.rect.size.y;
      if (bottom > viewBottomY || top < viewTopY) {
        visible = false;
      }

      rt.gameObject.SetActive(visible);
    }
  }

  /// <summary>
  /// Runs in two passes. A sizing pass (positionChildren false) measures min heights, and a
  /// positioning pass moves the children. A pass is skipped when width, screen size and duration
  /// have not changed.
  /// </summary>
  private void PerformLayoutVerticalAnimated(bool positionChildren, float duration) {
    if (_layoutChildren == null || _layoutChildren.Count == 0) { return; }

    float width = rectTransform.rect.size.x;
    Vector2 screenSize = new Vector2(Screen.width, Screen.height);

    //if we're asked to not position children (which actually moves things around), we don't really need to repeat the work we just did
    if (width == _lastLayoutWidth && duration <= 0f && screenSize == _lastLayoutScreenSize) {
      // ...but we should never skip a positioning child layout pass after a height position pass (since our height depends on lastChild)
      if (!positionChildren || _lastLayoutPositionedChildren) { return; }
    }

    int childIndex = 0;
    float y = PerformMainContentLayout(ref childIndex, positionChildren, duration);

    //retrieve the last confirmed story sentence layout object to inform our choice layout code
    int lastSentenceIndex = childIndex - 1;
    SentenceLayoutController lastSentence = null;
    if (lastSentenceIndex >= 0) {
      lastSentence = _layoutChildren[lastSentenceIndex] as SentenceLayoutController;
    }

    //consider choice layout for this pass...
    float choiceIndent = paragraphIndent;
    bool inlineChoices = choicesAreInline;
    if (choicesAreInline && lastSentence != null) {
      float trailing = lastSentence.trailingLineWidth;
      float indentLimit = maxIndentProportion * width;

      // Inline only when the last line ends past the paragraph indent and before the limit. With
      // width 600 and 0.55 the limit is 330. A trailing width of 200 puts choices at x = 200, and
      // y backs up one line so the first choice shares that line.
      if (trailing > paragraphIndent && trailing < indentLimit) {
        choiceIndent = trailing;
        y -= lastSentence.lineHeight;
      } else {
        inlineChoices = false;
      }
    }

    // The paragraph gap is added only when choices start on a fresh line.
    if (!inlineChoices) {
      y += paragraphSpacing;
    }

    y = PerformChoicesLayout(ref childIndex, positionChildren, duration, choiceIndent, y);

    _lastLayoutWidth = width;
    _lastLayoutHeight = y;
    _lastLayoutPositionedChildren = positionChildren;
    _lastLayoutScreenSize = screenSize;

    // Min and preferred height on axis 1 both become the total content height.
    SetLayoutInputForAxis(_lastLayoutHeight, _lastLayoutHeight, 0f, 1);
  }

  /// <summary>
  /// Stacks sentences and other children from y = 0 and stops at the first choice, leaving childIdx
  /// pointing at it.
  /// </summary>
  private float PerformMainContentLayout(ref int childIdx, bool positionChildren, float duration) {
    float y = 0f;
    bool firstChild = true;

    float nextIndent = paragraphIndent;

    while (childIdx < _layoutChildren.Count) {
      var child = _layoutChildren[childIdx];
      var childRect = child.transform as RectTransform;
      float childHeight = 0f;

      if (child is StoryChoiceElement) { break; }

      bool visibleChild = childRect.gameObject.activeSelf;

      var sentenceLayout = child as SentenceLayoutController;
      float sentenceIndent = 0f;
      if (sentenceLayout) {
        sentenceIndent = nextIndent;
        if (sentenceLayout.startsNewParagraph) {
          sentenceIndent = paragraphIndent;
          if (!firstChild) {
            y += paragraphSpacing;
          }
        } else {
          // A sentence that continues a paragraph backs up one line height. It then starts on the
          // previous sentence's last line, indented by that line's trailing width.
          y -= sentenceLayout.lineHeight;
        }
        nextIndent = sentenceLayout.trailingLineWidth;
      }

      //...we use minimum height for text objects in view, and size for text objects out of view. This is a speed optimisation -
      //...the minimum height calc is slower for text, and so we don't calculate it for off screen text elements.
      //...they just talk to theselves in their updates
      if (!visibleChild || sentenceLayout == null) {
          childHeight = childRect.rect.size.y;
      } else if (sentenceLayout && !positionChildren) {
          sentenceLayout.indent = sentenceIndent;
          sentenceLayout.CalculateLayoutInputVertical();
          childHeight = LayoutUtility.GetMinHeight(childRect);
      }

      if (positionChildren && visibleChild) {
        AnimatableRect arect = childRect.GetComponent<AnimatableRect>();

        AnimatableRect.AnimationCallback positionFn = () => {
          if (sentenceLayout) {
            childHeight = sentenceLayout.AnimateToIndent(sentenceIndent, duration);
          }
          SetChildAlongAxis(childRect, 1, y, childHeight);
        };

        if (arect) {
          arect.Animate(duration, positionFn);
        } else {
          positionFn();
        }
      }

      y += childHeight;
      firstChild = false;
      childIdx++;
    }

    return y;
  }

  /// <summary>
  /// Choices are placed at x = choiceIndent and take the remaining width. Other children are
  /// stacked vertically at their current height.
  /// </summary>
  private float PerformChoicesLayout(ref int childIdx, bool positionChildren, float duration, float choiceIndent, float y) {
    float rectWidth = rectTransform.rect.size.x;
    float choicesWidth = rectWidth - choiceIndent;

    while (childIdx < _layoutChildren.Count) {
      var child = _layoutChildren[childIdx];
      var childRect = child.transform as RectTransform;

      var choice = child as StoryChoiceElement;
      if (choice != null) {
        SentenceLayoutController choiceSentence = choice.GetComponent<SentenceLayoutController>();

        // A choice is redone on a positioning pass, or whenever its width no longer matches the
        // choice column.
        if (positionChildren || childRect.rect.size.x != choicesWidth) {
          var arect = childRect.GetComponent<AnimatableRect>();
          arect.Animate(duration, () => {
            // The horizontal offset comes from the rect's x position, so the text itself carries
            // no indent.
            choiceSentence.indent = 0f;
            SetChildAlongAxis(childRect, 0, choiceIndent, choicesWidth);
            choiceSentence.CalculateLayoutInputVertical();
            float minHeight = LayoutUtility.GetMinHeight(childRect);
            SetChildAlongAxis(childRect, 1, y, minHeight);
          });
        }
      } else {
        // if it's not a story text element then just set the ysize
        var childRectTransform = child as RectTransform;
        if (childRectTransform != null) {
          SetChildAlongAxis(childRectTransform, 1, y, childRectTransform.rect.size.y);
        }
      }

      y += childRect.rect.size.y;
      childIdx++;
    }

    return y;
  }

  protected override void OnTransformChildrenChanged() {
    base.OnTransformChildrenChanged();

    ResetCachedLayout();
    RefreshContentLists();
  }

  /// <summary>
  /// -1 never equals a real width, so the next layout passes cannot take the early-return path.
  /// </summary>
  private void ResetCachedLayout() {
    _lastLayoutHeight = -1f;
    _lastLayoutWidth = -1f;
    _lastHorizontalLayoutWidth = -1f;
    _lastLayoutPositionedChildren = false;
  }

  private void IterateSentenceLayouts(Action<SentenceLayoutController> it) {
    if (_layoutChildren == null) { return; }

    foreach (var child in _layoutChildren) {
      var sentence = child as SentenceLayoutController;
      if (!sentence) {
        var choice = child as StoryChoiceElement;
        if (choice) {
          sentence = choice.GetComponent<SentenceLayoutController>();
        }
      }

      if (sentence) {
        it(sentence);
      }
    }
  }

  /// <summary>
  /// List order follows the transform's child order. The layout passes rely on this, so choices
  /// must come after the story content.
  /// </summary>
  private void RefreshContentLists() {
    if (_layoutChildren == null) {
      _layoutChildren = new List<Component>();
    } else {
      _layoutChildren.Clear();
    }

    foreach (RectTransform childTransform in transform) {
      var sentence = childTransform.GetComponent<SentenceLayoutController>();
      if (sentence != null) {
        //don't count choices as children until they're ready to display!
        var choiceElement = childTransform.GetComponent<StoryChoiceElement>();
        // A choice component that is disabled is laid out as an ordinary sentence.
        if (choiceElement != null && choiceElement.enabled) {
          _layoutChildren.Add(choiceElement);
        } else {
          _layoutChildren.Add(sentence);
        }

        // New children pick up the current alignment setting.
        sentence.pixelEdgeAlignment = pixelEdgeAlignment;
      } else {
        //if it's not a story text element, count it
        _layoutChildren.Add(childTransform);
      }
    }
  }
}
