/*
 * Horizontally scrolling strip that builds one card view per InfoCard and keeps a chosen card
 * centred. Setting infoCards rebuilds the views only when the list changes in nullness or
 * contents. A rebuild destroys the old views and creates new ones from the prefab that matches
 * each card's type. It then either restores the previous scroll position or snaps to the best
 * target card a frame later. Scrolling tweens the content's local x to minus a card's x, and
 * bookend spacers sized from the canvas width let the first and last cards reach the centre.
 */
using System.Collections.Generic;
using System.Linq;
using GameData.Multiplayer;
using GameViews.Globe;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using GameData.Clues;
using GameResources.MapData;

namespace GameViews.InfoCard
{
	public class InfoCardsView : ShowHideViewUsingAnimatorBase, IInfoCardsView
	{
		public ClueCardView clueCardPrefab;
		public EmbarkCardView embarkCardPrefab;
		public DepartureCardView departureCardPrefab;
		public GhostCardView ghostCardPrefab;


		/// <summary>
		/// Reads and writes the title Text found in Awake, so it needs Awake to have run first.
		/// </summary>
		public string title { get { return _titleText.text; } set { _titleText.text = value; } }
		public bool hasInfoCards { get { return (infoCards != null) && (infoCards.Count > 0); } }
		public IList<InfoCard> infoCards
		{
			get { return _infoCards; }
			set
			{
				// Rebuilds when exactly one of the old and new lists is null, or when both exist
				// but differ element by element. SequenceEqual uses the cards' Equals, so a new
				// ClueInfoCard for the same clue counts as unchanged and keeps the existing views.
				// Only the reference is swapped in that case.
				if (((_infoCards == null) != (value == null)) || ((_infoCards != null) && !_infoCards.SequenceEqual(value)))
				{
					_infoCards = value;
					UpdateView();
				}
				else
				{
					_infoCards = value;
				}
			}
		}
		public int numInfoCardSubviews => infoCardViews.Count;
		
		/// <summary>
		/// Width of the clue card prefab's layout element, used as the width of every card type.
		/// </summary>
		private float infoCardWidth => clueCardPrefab.GetComponent<LayoutElement>().preferredWidth;

		
		public int centreInfoCardIndex
		{
			// Clamped to the last index of both the views and the cards. For example, a stored 5
			// with 3 views and 4 cards gives 2, and with no cards it gives -1.
			get { return Mathf.Min(_centreInfoCardIndex, infoCardViews.Count-1, infoCards.Count-1); }
			set { _centreInfoCardIndex = value; }
		}


		private int _centreInfoCardIndex;
		private Canvas canvas;
		private HorizontalLayoutGroup infoCardsLayoutGroup;
		private readonly IList<InfoCardView> infoCardViews = new List<InfoCardView>();
		private PositionTween positionTween;
		private RectTransform infoCardContainer;
		private LayoutElement leftBookend;
		private LayoutElement rightBookend;
		private IList<InfoCard> _infoCards;
		private Text _titleText;


		/// <summary>
		/// Once fully hidden, the strip snaps without animation to the best target card, so it is
		/// already centred on that card when shown again.
		/// </summary>
		protected override void OnFullyHiddenEnd()
		{
			base.OnFullyHiddenEnd();
			
			TweenToCardView(GetBestTargetCard(), 0);
		}


		private void Awake()
		{
			var infoCardCanvasObject = gameObject.FindChildWithName("InfoCardCanvas");
			canvas = infoCardCanvasObject.GetComponent<Canvas>();
			var infoCardViewObject = infoCardCanvasObject.FindChildWithName("InfoCardView");
			var scrollViewObject = infoCardViewObject.FindChildWithName("ScrollView");
			var scrollContentsObject = scrollViewObject.FindChildWithName("ScrollContents");
			positionTween = scrollContentsObject.GetComponent<PositionTween>();
			infoCardsLayoutGroup = scrollContentsObject.GetComponent<HorizontalLayoutGroup>();
			// Sets the animator that the show/hide base class drives.
			showHideAnimator = infoCardViewObject.GetComponent<Animator>();
			infoCardContainer = scrollContentsObject.FindChildWithName("Info Cards").GetComponent<RectTransform>();
			leftBookend = scrollContentsObject.FindChildWithName("Left Bookend").GetComponent<LayoutElement>();
			rightBookend = scrollContentsObject.FindChildWithName("Right Bookend").GetComponent<LayoutElement>();
			
			var titleTextObject = infoCardViewObject.FindChildWithName("TitleText");
			_titleText = titleTextObject.GetComponent<Text>();
		}
		
		
		public void Drag()
		{
		}


		/// <summary>
		/// When a drag ends, the strip settles on whichever card is nearest the centre.
		/// </summary>
		public void EndDrag()
		{
			TweenToCentermostCardView();
		}
		
		
		/// <summary>
		/// Bookends are recomputed on each view update, before the base handling, so they follow
		/// the current canvas width.
		/// </summary>
		protected override void OnViewUpdate()
		{
			RefreshBookends();
			base.OnViewUpdate();
		}
		
		
		private void RefreshBookends()
		{
			var canvasWidth = ((RectTransform)canvas.transform).rect.width;
			var spacingWithinLayout = infoCardsLayoutGroup.spacing;
			// For example, canvas 1000, card 300 and spacing 20 give 1000*0.5 - (150 + 20) = 330
			// for each bookend.
			var size = (canvasWidth*0.5f) - ((infoCardWidth*0.5f) + spacingWithinLayout); // Set size so card is always centred.
			leftBookend.preferredWidth = size;
			rightBookend.preferredWidth = size;
		}
		
		
		private void TweenToCentermostCardView()
		{
			var centermostCard = GetCentermostCard();
			if (centermostCard == null) return;

			TweenToCardView(centermostCard, 0.4f);
		}
		
		
		/// <summary>
		/// Linear scan for the view whose position is nearest the canvas centre. Only strictly
		/// smaller distances replace the current best, so on ties the earlier view wins. Returns
		/// null when there are no views.
		/// </summary>
		private InfoCardView GetCentermostCard()
		{
			if (infoCardViews.Count == 0) return null;
			var screenWidth = ((RectTransform)canvas.transform).rect.width;
			var screenCenterX = screenWidth*0.5f;
			var result = infoCardViews[0];
			var cardScreenX = GetScreenPosition(infoCardViews[0]);
			var cardDistanceFromCenter = Mathf.Abs(screenCenterX - cardScreenX);
			var maxCardDistance = Mathf.Abs(screenCenterX - cardScreenX);
			
			foreach (var infoCardView in infoCardViews)
			{
				cardScreenX = GetScreenPosition(infoCardView);
				cardDistanceFromCenter = Mathf.Abs(screenCenterX - cardScreenX);
				
				if (cardDistanceFromCenter < maxCardDistance)
				{
					maxCardDistance = cardDistanceFromCenter;
					result = infoCardView;
				}
			}
			
			return result;
		}
		
		
		/// <summary>
		/// Adds the scrolled content's x and half the canvas width to the card's local x, so a
		/// result of half the width means the card is centred. For example, card 400, content -400
		/// and canvas 1000 give 500.
		/// </summary>
		private float GetScreenPosition(InfoCardView infoCardView)
		{
			var position = infoCardView.transform.localPosition.x;
			var result = position + 
			             positionTween.content.transform.localPosition.x +
			             ((RectTransform)canvas.transform).rect.width*0.5f;
			return result;
		}
		
		
		private void TweenToCardView(InfoCardView infoCardView, float time = 0.4f)
		{
			// With no card views there is no card to bring to the centre.
			if (infoCardView == null) return;
			// Moving the content to minus the card's x cancels the card's offset, which is what
			// GetScreenPosition treats as centred. The content's y is left as it is.
			var cardViewPosition = -(infoCardView.GetComponent<RectTransform>()).localPosition.x;
			var targetPosition = new Vector2(cardViewPosition, positionTween.content.localPosition.y);

			TweenToPosition(targetPosition, time);
		}
		
		
		private void TweenToPosition(Vector2 targetPosition, float time = 0.4f)
		{
			// A zero time stops any running tween and writes the position to both the content and
			// the tween's current value, so the two agree before any later tween starts.
			if (time == 0f)
			{
				positionTween.tween.Stop();
				var localPosition = targetPosition;
				positionTween.content.transform.localPosition = localPosition;
				positionTween.tween.currentValue = localPosition;
			}
			else
			{
				// Otherwise eases out from the content's current position over the given number of
				// seconds.
				positionTween.tween.Tween(positionTween.content.localPosition, targetPosition, time,
					AnimationCurveX.easeOut);
			}
		}
		
		
		/// <summary>
		/// Click handler shared by every card view, which scrolls the clicked card to the centre.
		/// </summary>
		private void OnClickClueCard(InfoCardView infoCardView)
		{
			TweenToCardView(infoCardView);
		}
		
		
		private void UpdateView()
		{
			// The count and scroll position are read before clearing, because clearing empties
			// infoCardViews.
			var previousViewCount = infoCardViews.Count;
			var previousContentPosition = (Vector2)positionTween.content.localPosition;
			ClearCardEntries();
			
			if (infoCards != null)
			{
				CreateInfoCardViews();
			}
			
			// The snap to the best card is delayed one frame so the layout group has placed the
			// new views before their x positions are read.
			if (previousViewCount == infoCardViews.Count)
			{
				// If the number of sub-views was previously the same,
				// then don't scroll the scroll view back to the central subview.
				TweenToPosition(previousContentPosition, time:0f);
			}
			else if (!infoCardViews.IsNullOrEmpty())
			{
				// If the number of sub-views is different (including 0),
				// then scroll the scroll view back to the central subview.
				CoroutineHelper.DelayFrame(() => TweenToCardView(GetBestTargetCard(), time:0f), frameCount:1);
			}
		}
		
		
		private void ClearCardEntries()
		{
			foreach (var infoCardView in infoCardViews)
			{
				// Destroy only takes effect at the end of the frame, so deactivating first drops
				// the old views out of the layout immediately.
				infoCardView.gameObject.SetActive(false);
				Destroy(infoCardView.gameObject);
			}
			
			infoCardViews.Clear();
		}
		
		
		/// <summary>
		/// Picks the first departure or embark view in list order. Failing that, it takes a ghost
		/// view sitting at the centre index; failing that, the middle view (index 2 of either 4 or
		/// 5 views). A departure or embark view found after that ghost still replaces it. Returns
		/// null when there are no views.
		/// </summary>
		private InfoCardView GetBestTargetCard()
		{
			if (infoCardViews.IsNullOrEmpty()) return null;
			
			InfoCardView result = null;

			// Prioritise the departure and embark cards, since they're the most important.
			foreach (var infoCardView in infoCardViews)
			{
				if (infoCardView is DepartureCardView)
				{
					result = infoCardView;
					break;
				}
				
				if (infoCardView is EmbarkCardView)
				{
					result = infoCardView;
					break;
				}

				if ((infoCardView == infoCardViews[centreInfoCardIndex]) &&
				    infoCardView is GhostCardView)
				{
					result = infoCardView;
				}
			}

			// None of the main cards are showing, so just default to the central card.
			if (result == null)
			{
				result = infoCardViews[Mathf.FloorToInt(infoCardViews.Count/2f)];
			}
			
			return result;
		}
		
		
		private void CreateInfoCardViews()
		{
			// Cards that produce no view are skipped, so view indices can fall behind card
			// indices.
			foreach (var infoCard in infoCards)
			{
				var infoCardView = CreateInfoCardSubview(infoCard);

				if (infoCardView != null)
				{
					infoCardView.OnClick += OnClickClueCard;
					infoCardView.transform.SetParentKeepingLocalTransform(infoCardContainer.transform);
					infoCardViews.Add(infoCardView);
				}
			}
		}


		/// <summary>
		/// Chooses by runtime type: clue cards need non-empty text, departure cards need a journey,
		/// and ghost cards are always built. Any other card gives null.
		/// </summary>
		private InfoCardView CreateInfoCardSubview(InfoCard currCard)
		{
			var clueCard = currCard as ClueInfoCard;
			var departureCard = currCard as DepartureInfoCard;
			var ghostCard = currCard as GhostInfoCard;
			
			if ((clueCard != null) && !string.IsNullOrEmpty(clueCard.clue.text))
			{
				return CreateClueCardSubview(clueCard);
			}
			
			if ((departureCard != null) && (departureCard.journey != null))
			{
				return CreateDepartureCardSubview(departureCard);
			}
			
			if (ghostCard != null)
			{
				return CreateGhostCardSubviewAs(ghostCard);
			}
			
			return null;
		}


		private InfoCardView CreateClueCardSubview(ClueInfoCard clueCard)
		{
			var clueCardView = Instantiate(clueCardPrefab);
			clueCardView.infoCard = clueCard;
			return clueCardView;
		}
		
		
		private InfoCardView CreateDepartureCardSubview(DepartureInfoCard departureCard)
		{
			// Departures the player can leave now get the embark view, and the rest get the plain
			// departure view. Both take the same DepartureInfoCard.
			if (departureCard.hasEmbarkButton)
			{
				var embarkCardView = Instantiate(embarkCardPrefab);
				embarkCardView.infoCard = departureCard;
				return embarkCardView;	
			}
			else
			{
				var departureCardView = Instantiate(departureCardPrefab);
				departureCardView.infoCard = departureCard;
				return departureCardView;
			}
		}
		
		
		private InfoCardView CreateGhostCardSubviewAs(GhostInfoCard ghostCard)
		{
			var ghostCardView = Instantiate(ghostCardPrefab);
			ghostCardView.infoCard = ghostCard;
			return ghostCardView;
		}
	}
}
