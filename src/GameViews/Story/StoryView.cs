/*
 * Drives the story panel: `SetupStory` applies a skin (font size, indent, colours, mask and the
 * animator's fade mode) and positions the Teltedor story. It then renders the latest chunk through
 * `ShowNextContent`, and `OnChoiceSelected` advances the story and renders again.
 * `ShowNextContent` turns chunk content into paragraph strings and `StoryHeading` objects, builds
 * choice strings with inline flags, gives generated clues to the player, and adds a continue
 * button when the chunk or story ends. `Awake` caches the contents, text layout, panel and scroll
 * references that every other method uses, so it must run first.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Game;
using GameViews.Settings;

namespace GameViews.Story
{
  //this class is the driver for StoryView. It administers the story view contents child object (StoryTextLayoutController), which in turn
  //arranges sentences and choices.
  public class StoryView : ShowHideViewUsingAnimatorBase, IStoryView
  {
    /// <summary>
    /// Hashed once so animator calls don't rehash the parameter and state names on each use.
    /// </summary>
    static readonly int kAnimFadeModeParameterNameHash = Animator.StringToHash("FadeMode");
    static readonly int kAnimFadeShowStateNameHash = Animator.StringToHash("Show_AsFadeIn");
    static readonly int kAnimFadeHideStateNameHash = Animator.StringToHash("Hide_AsFadeOut");

    //serialized references

    public GameObject storyOwner;
    public int prologueFontSize = 22;
    public int normalFontSize = 22;
    public float standardIndent = 30f;
    public float minimumHeight = 250f;

    private Teltedor.Story _story;
    private bool _hasStory;
    private StoryViewContents _contents;
    private StoryTextLayoutController _textLayout;
    private ScrollRect _storyScrollRect;
    private float _baseScrollSensitivity;
    private IList<string> _currentChoicePreviews;
    private GameObject _storyViewPanel;
    private bool _useRotationTransitionIn;
    private string _startStitch;
    private StorySkin _skin;

    public bool hasStory { get { return _hasStory; } }
    /// <summary>
    /// The first access looks up the Teltedor.Story component on storyOwner; later accesses return
    /// the cached one.
    /// </summary>
    public Teltedor.Story story {
      get {
        if (_story == null) {
          _story = storyOwner.GetComponent<Teltedor.Story>();
        }
        return _story;
      }
    }
    /// <summary>
    /// Setting the skin also pushes the FadeMode animator flag, so the skin chosen decides which
    /// show/hide transition plays.
    /// </summary>
    public StorySkin currSkin {
      get { return _skin; }
      private set {
        _skin = value;
        UpdateAnimatorParams();
      }
    }

    /// <summary>
    /// FadeMode is true only for the Prologue skin. It is skipped while the animator is missing or
    /// inactive, and OnShownValueChanged reapplies it when visibility changes.
    /// </summary>
    void UpdateAnimatorParams() {
      if (showHideAnimator != null && showHideAnimator.isActiveAndEnabled) {
        showHideAnimator.SetBool(kAnimFadeModeParameterNameHash, currSkin == StorySkin.Prologue);
      }
    }

    protected override void OnFullyShownBegin() {
      //edge pixel alignment needs to happen at the point where the panel is not scaled at all
      _textLayout.pixelEdgeAlignment = true;

      //pixel alignment usually only triggers on a change of size or position, so now we must ask for it
      _textLayout.ForceRefreshLayout();
    }

    public GameObject storyViewPanel { get { return _storyViewPanel; } }

    /// <summary>
    /// Order matters here: alignment is switched off before content arrives, the skin is set before
    /// content is rendered, and the panel is shrunk and sized to fit only after ShowNextContent has
    /// filled it.
    /// </summary>
    public void SetupStory(string storyStartStitch, StorySkin skin) {
      _hasStory = true;
      _startStitch = storyStartStitch;

      //don't check for half pixel alignment until we shrink to visible size
      _textLayout.pixelEdgeAlignment = false;

      currSkin = skin;

      //DEBUG - always pulse on choices in New City, regardless of Story Skin
      bool isInNewCity = player != null && player.currentCity != null && player.currentCity.isLondon && !player.backInLondon;

      // Choices pulse for the Prologue skin, or for any skin while the city test above holds.
      _contents.pulseChoices = (skin == StorySkin.Prologue || isInNewCity);

      if (skin == StorySkin.Prologue) {
        _contents.fontSize = prologueFontSize;
        _textLayout.paragraphIndent = 0f;
      } else {
        _contents.fontSize = normalFontSize;
        _textLayout.paragraphIndent = standardIndent;
      }

      // Set the panel background color.
      Image panelImageComponent = storyViewPanel.GetComponent<Image>();
      if (skin == StorySkin.White) {
        panelImageComponent.color = Color.white.SetAlpha(0.9f);
        _contents.color = Color.black;

        // Play "shuffling of paper" sound.
        if (Game.Static.gameAudio != null) {
            Game.Static.gameAudio.sfxController.PlayNewspaper();
        }
      } else {
        panelImageComponent.color = Color.black.SetAlpha(0.9f);
        _contents.color = Color.white;
      }

      // A start stitch jumps the story there. Without one, Begin runs only when no chunks exist
      // yet, so a story that already has state resumes where it was instead of restarting.
      if (_startStitch != null) {
        story.ContinueFrom(_startStitch);
      } else if (story.state.NumberOfChunks == 0) {
        story.Begin();
      }

      ShowNextContent(false);

      if (Game.Constants.kAutoPlay)
        DebugAutoPlayChoice();

      //size the story panel down to the minimum height
      RectTransform panelRectTransform = storyViewPanel.transform as RectTransform;

      // sizeDelta is a struct, so it is copied, edited and assigned back; editing the property's y
      // directly would not change the transform.
      Vector2 panelSizeDelta = panelRectTransform.sizeDelta;
      panelSizeDelta.y = minimumHeight;
      panelRectTransform.sizeDelta = panelSizeDelta;
      storyViewPanel.GetComponent<StoryViewPanelLayoutSelfController>().SizeToFit();

      Mask mask = storyViewPanel.GetComponent<Mask>();
      // Hiding the mask graphic stops the panel Image from drawing for the Prologue skin while
      // still clipping children to its shape.
      mask.showMaskGraphic = (skin != StorySkin.Prologue);
    }

    /// <summary>
    /// Only the view is cleared; story state stays, so a later SetupStory with a null stitch
    /// continues from the existing chunks.
    /// </summary>
    public void ClearStory() {
      _hasStory = false;
      _startStitch = null;
      _contents.Clear();
    }

    public void EnableDebugFastMode() {
      _contents.debugFastMode = true;
    }

    public bool useRotationTransitionIn {
      get { return _useRotationTransitionIn; }
      set {
        _useRotationTransitionIn = value;
      }
    }

    /// <summary>
    /// The index is looked up in the options of the chunk shown before continuing. The chosen
    /// option's inline flag decides whether the next content starts on the same line.
    /// </summary>
    public void OnChoiceSelected(int choiceIndex) {
      Teltedor.StoryOption option = story.state.LatestChunk.Options[choiceIndex];
      story.ContinueFrom(option.linkPath);

      ShowNextContent(IsOptionInline(option));

      _contents.AnimateLayout(false);

      if (Game.Constants.kAutoPlay)
        DebugAutoPlayChoice();
    }

    public string currentText { get { return _contents.currentText; } }

    /// <summary>
    /// Layouts are marked dirty before the base class reacts, so the rebuild happens alongside the
    /// show or hide.
    /// </summary>
    protected override void OnShownValueChanged() {
      UpdateAnimatorParams();

      // HACK: aggressively recalc our graphics on visibility change, to prevent gridlayoutgroup flaking out
      if (_textLayout != null) {
        LayoutRebuilder.MarkLayoutForRebuild(_textLayout.transform as RectTransform);
      }
      LayoutRebuilder.MarkLayoutForRebuild(storyViewPanel.transform as RectTransform);

      base.OnShownValueChanged();
    }

    /// <summary>
    /// Children are found by exact names down the hierarchy; a renamed object makes these lookups
    /// fail.
    /// </summary>
    void Awake() {
      GameObject storyViewCanvas = gameObject.FindChildWithName("StoryViewCanvas");
      GameObject storyView = storyViewCanvas.FindChildWithName("StoryView");

      _storyViewPanel = storyView.FindChildWithName("StoryViewPanel");
      _contents = gameObject.GetComponent<StoryViewContents>();
      _textLayout = _storyViewPanel.GetComponentInChildren<StoryTextLayoutController>();
      _storyScrollRect = _storyViewPanel.FindChildWithName("ScrollView").GetComponent<ScrollRect>();
      // The editor-set sensitivity is captured once so OnViewUpdate scales from it rather than
      // compounding its own result.
      _baseScrollSensitivity = _storyScrollRect.scrollSensitivity;

      showHideAnimator = storyView.GetComponent<Animator>();
      AddShowStateNameHash(kAnimFadeShowStateNameHash);
      AddHideStateNameHash(kAnimFadeHideStateNameHash);

      isShown = false;

      LayoutRebuilder.MarkLayoutForRebuild(storyViewPanel.transform as RectTransform);
    }

    /// <summary>
    /// This is recomputed every update so preference changes apply at once. For example, base 1 ×
    /// preference 2 × platform 1.5 gives 3.
    /// </summary>
    protected override void OnViewUpdate() {
      // boost our scroll sensitivity by platform constant and pref sensitivity
      _storyScrollRect.scrollSensitivity = _baseScrollSensitivity * PlayerPrefsReader.scrollSensitivity * PlayerPrefsReader.platformScrollSensitivityMultiplier;
    }

    /// <summary>
    /// A chunk with no content and no options gets only a continue button. It returns early, so
    /// choices, clues and the finish event are skipped.
    /// </summary>
    private void ShowNextContent(bool startInline) {
      _currentChoicePreviews = null;
      Teltedor.StoryChunk chunk = story.state.LatestChunk;

      if (chunk.Content.Count == 0) {
        if (chunk.Options == null || chunk.Options.Count == 0) {
          _contents.AddContinueButton();
          return;
        }
      }

      IList<object> contentObjects = FormattedContentObjectsFromChunk(chunk);
      _contents.ConfirmContentObjects(contentObjects, startInline);

      // Options whose parsed title is empty are dropped. keptOptionIndex keeps the flags aligned with
      // optionList. With three options where the second parses empty, the flags read [first,
      // third, false].
      List<Teltedor.StoryOption> chunkOptions = (story.state.LatestChunk.Options != null) ? story.state.LatestChunk.Options : new List<Teltedor.StoryOption>();
      // chunkOptions is never null at this point, so this is simply its Count.
      int numOptions = (chunkOptions != null) ? chunkOptions.Count : 0;
      var optionList = new List<string>(numOptions);
      bool[] optionsAreInline = new bool[numOptions];
      int keptOptionIndex = 0;
      if (numOptions > 0) {
        foreach (Teltedor.StoryOption storyOption in chunkOptions) {
          string title = storyOption.title + " ...";
          string option = TextMarkup.Parse(title);
          if (option.Length == 0)
            continue;
          optionList.Add(option);
          optionsAreInline[keptOptionIndex] = IsOptionInline(storyOption);
          keptOptionIndex++;
        }
      }

      // Clues are added to the player after the text is formatted, and each time this chunk is
      // shown.
      DetectAndAddTextualClues(story.state.LatestChunk);

      // The choice list is copied and wrapped read-only, so the contents object can't alter the
      // stored previews.
      _currentChoicePreviews = new List<string>(optionList).AsReadOnly();
      _contents.SetChoices(_currentChoicePreviews, optionsAreInline);

      // When the story is finished, the continue button comes after any choices and the
      // section-finished event is raised.
      if (story.IsFinished) {
        _contents.AddContinueButton();
        DynamicEvent.Raise("StoryViewDidFinishStorySection");
      }
    }

    /// <summary>
    /// Inline only when userInfo holds a bool under "inlineOption"; a missing key, another type or
    /// null userInfo all give false.
    /// </summary>
    bool IsOptionInline(Teltedor.StoryOption option) {
      if (option.userInfo != null) {
        object optionInline = option.userInfo.GetOrDefault("inlineOption");
        if (optionInline != null && optionInline is bool) {
          return (bool)optionInline;
        }
      }
      return false;
    }

    void DetectAndAddTextualClues(Teltedor.StoryChunk chunk)
    {
      foreach (object obj in chunk.Content) {
        if (obj is InsertClueFromGenericLocal) {
          InsertClueFromGenericLocal genClue = obj as InsertClueFromGenericLocal;
          if (genClue.generatedClue != null) {
            player.AddClue(genClue.generatedClue);
          }
        }
      }
    }

    /// <summary>
    /// All content is joined into one string, heading styles become "§N" marker lines, and the
    /// string is split on newlines. Each line maps to null (blank or marker), a StoryHeading, or
    /// parsed paragraph text, so the list may contain nulls.
    /// </summary>
    IList<object> FormattedContentObjectsFromChunk(Teltedor.StoryChunk chunk) {
      IList<object> objs = chunk.Content;
      List<NextHeadingStyle> headingStyles = new List<NextHeadingStyle>();
      int headingsIdx = 0;

      var storyTextSB = new StringBuilder();
      // The list is iterated over an array copy.
      foreach (object obj in objs.ToArray()) {
        string chunkText = null;

        if (obj is InsertClueFromGenericLocal) {
          InsertClueFromGenericLocal genClue = (InsertClueFromGenericLocal)obj;
          chunkText = genClue.generatedText;
        } else if (obj is NextHeadingStyle) {
          headingStyles.Add((NextHeadingStyle)obj);
          // For example, the second heading style in a chunk emits "\n§1\n", putting its marker on
          // a line of its own.
          chunkText = String.Format("\n§{0}\n", headingsIdx++);
        } else if (obj is string) {
          chunkText = (string)obj;
        } else {
          chunkText = "UNEXPECTED CONTENT TYPE: " + obj.ToString();
        }

        if (chunkText != null) {
          storyTextSB.Append(chunkText);
        }
      }

      // HACK: make sure we recognise the dodgy HTML newline stuff as newlines
      storyTextSB.Replace("<br>", "\n");
      string storyText = storyTextSB.ToString();
      string[] paragraphs = storyText.Split('\n');
      NextHeadingStyle nextHeadingStyle = null;
      IList<object> retObjs =
        paragraphs.Select(paragraph => {
          var trimmedParagraph = paragraph.Trim();
          var headingIdx = trimmedParagraph.IndexOf("§");
          if (headingIdx != -1) {
            // Only the one character after the marker is read. For "§1", idx is 1, which selects
            // headingStyles[1] for the next heading line; the marker line itself yields null.
            var idxStr = trimmedParagraph.Substring(headingIdx + 1, 1);
            int idx = Convert.ToInt32(idxStr);
            if (idx < headingStyles.Count) {
              nextHeadingStyle = headingStyles[idx];
            }
          } else if (trimmedParagraph.Length > 0) {
            int numLowers = TextMarkup.Tests.CountCasedCharactersIn(trimmedParagraph, TextMarkup.Tests.TestForCase.Lower);
            int numUppers = TextMarkup.Tests.CountCasedCharactersIn(trimmedParagraph, TextMarkup.Tests.TestForCase.Upper);
            // An all-capitals line with more than two capitals counts as a heading. "CHAPTER ONE"
            // has 10 capitals and no lowercase, so it is a heading; "OK" has only 2 capitals, so
            // it stays a paragraph.
            var cheapIsHeadingTest = (numUppers > 2 && numLowers == 0);
            if (cheapIsHeadingTest) {
              string headingStyleName = null;
              if (nextHeadingStyle != null) {
                headingStyleName = nextHeadingStyle.styleName;
              }
              var headingObject = new StoryHeading(trimmedParagraph, headingStyleName);
              // A pending style applies to a single heading only; later headings get a null style
              // unless another marker precedes them.
              nextHeadingStyle = null;
              return headingObject;
            } else {
              return TextMarkup.Parse(trimmedParagraph);
            }
          }

          return (object)null;
        }).ToList();

      return retObjs;
    }

    void DebugAutoPlayChoice() {
    }

    /// <summary>
    /// Shared player from Game.Static; it may be null, which SetupStory checks for.
    /// </summary>
    static Game.Player.IPlayer player { get { return Game.Static.player; } }
  }
}
