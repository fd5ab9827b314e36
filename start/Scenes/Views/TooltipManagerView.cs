// The tooltips: the manager's own canvas, where a tooltip is made from the prefab after the pointer has rested on
// something that carries a TooltipInfo.
using UnityEngine;
using UnityEngine.UI;
using GameViews.Tooltip;

namespace Start {
	public static partial class Views {
		public static GameObject TooltipManagerView( GameObject parent ) {
			var root = Build.Ui( "TooltipManagerView", parent );
			root.AddComponent<Canvas>();
			root.AddComponent<global::GameViews.Tooltip.TooltipManagerView>().tooltipPrefab = TooltipParts.TooltipPrefab();
			return root;
		}

		static class TooltipParts {
			/// A box whose text sits in a container, laid out beside the pointer.
			public static TooltipView TooltipPrefab() {
				var obj = Build.Prefab( "TooltipView", true );
				ViewParts.Size( obj, 200f, 40f );
				obj.AddComponent<Image>();
				obj.AddComponent<HorizontalLayoutGroup>();
				Build.ShowHideAnimator( obj, 0.2f );
				var container = Build.Ui( "Container", obj );
				ViewParts.Size( container, 200f, 40f );
				ViewParts.Fill( ViewParts.Label( "Text", container, "" ).gameObject );
				var view = obj.AddComponent<TooltipView>();
				view.container = (RectTransform)container.transform;
				return view;
			}
		}
	}
}
