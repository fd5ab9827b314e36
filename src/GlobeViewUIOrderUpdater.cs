/*
 * Reorders this object's children every LateUpdate so their sibling order follows a depth key,
 * highest first; in Unity UI, later siblings draw on top. Each child's component checks are
 * cached, and entries for destroyed transforms are pruned. At most _maxUIOrderChangesPerFrame
 * moves happen per frame, so a large reshuffle settles over several frames.
 */
using GameViews.Globe;
using GameViews.Globe.Impl;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class GlobeViewUIOrderUpdater: MonoBehaviour
{
	private IList<Transform> children = new List<Transform>();
	private IDictionary<Transform, OrderInfo> infocache = new Dictionary<Transform, OrderInfo>();
	private IList<KeyValuePair<Transform, OrderInfo>> removePairs = new List<KeyValuePair<Transform, OrderInfo>>();
	
	private struct OrderInfo
	{
		public bool isTransportIcon;
		public bool isGhost;
	}

	[SerializeField]
	private int _maxUIOrderChangesPerFrame = 7;

	private void LateUpdate()
	{
		children.Clear();
		foreach (Transform child in transform)
		{
			if (child != null)
			{
				children.Add(child);
			}
		}
		
		removePairs.Clear();
		foreach (var pair in infocache)
		{
			// Destroyed transforms compare equal to null in Unity, so their cache entries are
			// dropped here.
			if (pair.Key == null)
			{
				removePairs.Add(pair);
			}
		}

		foreach (var pair in removePairs) {
			infocache.Remove(pair);
		}
		removePairs.Clear();
		
		var sortedChildren = from child in children
		                     orderby ZOrderforChild(child) descending
		                     select child;

		int nextIndex = 0;
		int numChanges = 0;
		foreach (Transform child in sortedChildren) {
			if (child.GetSiblingIndex() != nextIndex) {
				child.SetSiblingIndex(nextIndex);
				numChanges++;
				
				// The default is 7; children past the limit keep their old places until later
				// frames.
				if (numChanges >= _maxUIOrderChangesPerFrame) {
					break;
				}
			}
			nextIndex++;
		}
		return;
		
		float ZOrderforChild(Transform child)
		{
			OrderInfo info;
			if (!infocache.TryGetValue(child, out info)) {
				info = new OrderInfo();
				info.isTransportIcon = child.GetComponent<TransportIcon>() != null;
				info.isGhost = child.GetComponent<GhostView>() != null;
				
				infocache[child] = info;
			}

			
			bool isTransportIcon = info.isTransportIcon;
			
			bool isGhost = info.isGhost;
			
			if (isTransportIcon) {
				// all transport icons get the very first end of the order
				return -2;
			} else if (isGhost) {
				float paddingForeground = 1f;
				// Ghosts always sort at or below -1, even at z = 0.
				return Mathf.Min(-paddingForeground, child.localPosition.z - paddingForeground); 			}
			// remaining view elements use their z-pos
			else
				return child.localPosition.z;
		}
	}
}
