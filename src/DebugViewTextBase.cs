using UnityEngine;
using UnityEngine.UI;
using static Utils.Debug.Views;

/// <summary>
/// A debug view that shows a text: while shown, its Text (on this object or a child) is drawn and
/// gets debugText again every frame. It starts hidden.
/// </summary>
public abstract class DebugViewTextBase : MonoBehaviour, IDebugView
{
	public abstract string viewName { get; }
	protected abstract string debugText { get; }

	Text _text;
	bool _isShown;

	public bool isShown {
		get { return _isShown; }
		set {
			_isShown = value;
			text.enabled = value;
		}
	}

	void Awake()
	{
		isShown = false;
	}

	void Update()
	{
		if (isShown) {
			text.text = debugText;
		}
	}

	Text text {
		get {
			if (_text == null) {
				_text = GetComponentInChildren<Text>(true);
			}
			return _text;
		}
	}
}
