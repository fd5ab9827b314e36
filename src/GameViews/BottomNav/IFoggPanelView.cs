/*
 * Queue of Fogg speech bubbles: add, clear, advance, and initialise alpha.
 */
namespace GameViews.BottomNav
{
	public interface IFoggPanelView {
		bool AddFoggBubble(FoggBubbleItem text);
		void ClearFoggBubbles();
		void AdvanceFoggBubbleQueue();
		void InitialiseFoggAlpha();
	}
}
