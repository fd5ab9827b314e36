// The overview of the trip. The outer object holds the canvas and the overview button (shown by the game once the
// trip is under way; it opens the overview for sharing); the inner one, of the same name, is the view with its
// animator, a close button and the container its statistics are made in, one at a time, from the statistic prefab.
using UnityEngine;
using UnityEngine.UI;
using GameViews.Overview;

namespace Start {
	public static partial class Views {
		public static GameObject OverviewView( GameObject parent ) {
			var root = Build.Ui( "OverviewView", parent );
			root.AddComponent<Canvas>();

			var inner = Build.Ui( "OverviewView", root );
			ViewParts.Fill( inner );
			Build.ShowHideAnimator( inner ).updateMode = AnimatorUpdateMode.UnscaledTime;

			var close = ViewParts.ButtonObj( "CloseButton", inner, "CLOSE" );
			ViewParts.Place( close.gameObject, Vector2.one, Vector2.one, Vector2.one, new Vector2( 120f, 50f ) );

			var statistics = Build.Ui( "Statistics", inner );
			ViewParts.Place( statistics, new Vector2( 0.5f, 0f ), new Vector2( 0.5f, 0f ), new Vector2( 0.5f, 0f ), new Vector2( 600f, 100f ) );

			// The button is off until the game shows it.
			var overviewButton = ViewParts.ButtonObj( "OverviewButton", root, null );
			ViewParts.Place( overviewButton.gameObject, Vector2.zero, Vector2.zero, Vector2.zero, new Vector2( 60f, 60f ) );
			overviewButton.onClick.AddListener( () => global::Game.Static.gameController.ShowOverviewInShareMode() );
			overviewButton.gameObject.SetActive( false );

			var view = inner.AddComponent<global::GameViews.Overview.OverviewView>();
			view.overviewButton = overviewButton.gameObject;
			view.statisticPrefab = OverviewParts.StatisticPrefab();
			view.statisticsContainer = statistics.transform;
			close.onClick.AddListener( view.ClickCloseButton );
			return root;
		}

		static class OverviewParts {
			/// A statistic's text on a button; clicking it, once fully shown, brings the next one.
			public static OverviewStatistic StatisticPrefab() {
				var obj = Build.Prefab( "OverviewStatistic", true );
				ViewParts.Place( obj, new Vector2( 0.5f, 0.5f ), new Vector2( 0.5f, 0.5f ), new Vector2( 0.5f, 0.5f ), new Vector2( 600f, 100f ) );
				var button = ViewParts.ButtonOn( obj, "" );
				Build.ShowHideAnimator( obj ).updateMode = AnimatorUpdateMode.UnscaledTime;
				var statistic = obj.AddComponent<OverviewStatistic>();
				button.onClick.AddListener( statistic.OnClicked );
				return statistic;
			}
		}
	}
}
