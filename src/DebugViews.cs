using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using static Utils.Debug.Views;

/// <summary>
/// Holds the debug views on its children and shows at most one of them at a time, by name.
/// </summary>
public class DebugViews : MonoBehaviour, IDebugViewController
{
	List<IDebugView> _views = new List<IDebugView>();
	IDebugView _currentView;

	public bool isShown { get { return _currentView != null; } }
	public string currentShownViewName { get { return _currentView != null ? _currentView.viewName : null; } }
	public ICollection<string> availableViewNames { get { return _views.Select(view => view.viewName).ToList(); } }

	/// <summary>
	/// The view shown before is hidden first; a name that no view has leaves none shown.
	/// </summary>
	public void ShowDebugView(string viewName)
	{
		HideDebugView();
		_currentView = _views.FirstOrDefault(view => view.viewName == viewName);
		if (_currentView != null) {
			_currentView.isShown = true;
		}
	}

	public void HideDebugView()
	{
		if (_currentView != null) {
			_currentView.isShown = false;
			_currentView = null;
		}
	}

	void Awake()
	{
		foreach (Transform child in transform) {
			var view = child.gameObject.GetComponentWhichImplements<IDebugView>();
			if (view != null) {
				_views.Add(view);
			}
		}
	}
}
