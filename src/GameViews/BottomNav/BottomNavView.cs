/*
 * Bottom navigation view that is shown and hidden through the Animator on its "BottomNavView"
 * child under "BottomNavViewCanvas". Awake resolves that child and the fog panel, which must exist
 * among the children.
 */
using UnityEngine;
using UnityEngine.UI;
namespace GameViews.BottomNav
{
  public class BottomNavView : ShowHideViewUsingAnimatorBase, IBottomNavView
  {
    GameObject bottomNavViewUIObj;

    public IFoggPanelView foggPanelView { get; set; }

    GameData.IGameData gameData { get { return GameData.Static.gameData; } }

    Game.Player.IPlayer player { get { return Game.Static.player; } }

    void Awake()
    {
      foggPanelView = GetComponentInChildren<IFoggPanelView>();
      var canvas  = gameObject.FindChildWithName( "BottomNavViewCanvas"  );
      bottomNavViewUIObj = canvas.FindChildWithName( "BottomNavView" );
      showHideAnimator = bottomNavViewUIObj.GetComponent< Animator >() ;
    }

    protected override void OnShownValueChanged()
    {
      // Snaps the fog panel's alpha before the base handling, so the panel does not fade from a
      // stale alpha after a visibility change.
      foggPanelView.InitialiseFoggAlpha();
      base.OnShownValueChanged();
    }
  }
}
