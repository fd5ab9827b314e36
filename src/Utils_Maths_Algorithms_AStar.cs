using System.Collections.Generic;
using System;

public static partial class Utils {
	public static partial class Algorithms {
		/// <summary>
		/// A* search over a graph described by delegates. Entries are created lazily as neighbours
		/// are reached.
		/// </summary>
		public class AStar<GraphElement> where GraphElement : class {
			public struct LazyGraph {
				public Func<GraphElement, GraphElement, float>   getLowestCostEstimateForMovementBetweenElementsFunc;
				public Func<GraphElement, IList<GraphElement>>   getElementsConnectedToElementFunc;
				public Func<GraphElement, GraphElement, float>   getActualCostForMovementBetweenElementsFunc;

				/// <summary>
				/// True only when all three delegates are set. Calculate does not check this
				/// itself.
				/// </summary>
				public bool GetIsValid() {
					var is_valid = this.getLowestCostEstimateForMovementBetweenElementsFunc != null;
					is_valid      &= this.getElementsConnectedToElementFunc              != null;
					is_valid      &= this.getActualCostForMovementBetweenElementsFunc    != null;
					return is_valid;
				}
			}

			public AStar( LazyGraph graph ) {
				_graph = graph;
			}

			/// <summary>
			/// Returns the path from start to target, both included, or null when the target isn't
			/// reached. All search state is discarded before returning.
			/// </summary>
			public List<GraphElement> Calculate( GraphElement startingElement, GraphElement targetElement ) {
				_sortedCandidateGraphEntries.Clear();

				// If the target has changed, and we already have known target data, invalidate all the prev graph data
				if( ( _targetEntry == null ) || ( targetElement != _targetEntry.graphElement) ) {
					_targetEntry = null;
					_graphEntries.Clear();
				}

				// If we don't have a target entry, create it
				if( _targetEntry == null ) {
					_targetEntry = CreateGraphEntryFor( targetElement );
				}

				// Create the start entry (reused if the start hasn't changed)
				AddStartGraphEntry( startingElement );

				while( true ) {
					// An empty candidate list means every reachable entry was processed or pruned.
					if( _sortedCandidateGraphEntries.Count == 0 ) {
						break;
					}

					GraphEntry bestEntry = GetCurrBestTestEntry();

					if( object.ReferenceEquals( bestEntry, targetElement ) ) {
						break;
					}

					ProcessBestEntry( bestEntry );
				}

				var solution = ExtractSolution( targetElement );

				_sortedCandidateGraphEntries = new List<GraphEntry>();
				_graphEntries = new Dictionary<GraphElement, GraphEntry>();
				_targetEntry = null;
				_startEntry = null;

				return solution;
			}

			private void AddStartGraphEntry( GraphElement startingElement ) {
				if( ( _startEntry == null ) || ( startingElement != _startEntry.graphElement ) ) {
					_startEntry = CreateGraphEntryFor( startingElement );
				}
				// The start entry seeds the candidate list with zero cost and no predecessor.
				AddSortedCandidate( _startEntry );
			}

			private void ProcessBestEntry( GraphEntry bestEntry ) {
				// Remove the entry from candidates because we're about to analyse it
				_sortedCandidateGraphEntries.RemoveAt( 0 );

				GraphElement graphElement = bestEntry.graphElement;
				// There's a new node (from the prev best), so let's look at it
				foreach( var connectedElement in bestEntry.connectedElements ) {
					var actualCostToHere = _graph.getActualCostForMovementBetweenElementsFunc( graphElement, connectedElement );
					var totalCostToHere = bestEntry.bestCostToHere + actualCostToHere;

					GraphEntry connectedEntry = GetEntryForElement( connectedElement );
					// The start is never re-entered, so its bestCostVia stays null and ends the
					// walk in ExtractSolution.
					if( connectedEntry == _startEntry ) {
						continue;
					}
					else if( connectedEntry == _targetEntry ) {
						// The target is updated only for a cheaper route. A non-null bestCostVia
						// marks that some route is known.
						if( ( connectedEntry.bestCostVia == null ) || ( totalCostToHere < connectedEntry.bestCostToHere ) ) {
							connectedEntry.SetBestCost( bestEntry, totalCostToHere );
							AddSortedCandidate( connectedEntry );
						}
					}
					// But if we already have an entry for here...
					else if( ( connectedEntry != null ) && ( connectedEntry.bestCostVia != null ) ) {
						// ...we only want to process and reference it
						// ...if it's a better route to hit the target
						if( totalCostToHere < connectedEntry.bestCostToHere ) {
							// Removed and re-added so that its position matches its new, lower
							// cost.
							RemoveSortedCandidate( connectedEntry );
							connectedEntry.SetBestCost( bestEntry, totalCostToHere );
							AddSortedCandidate( connectedEntry );
						}
					}
					// If there's no graph entry, or there was one for here, but we haven't yet analysed
					// it, then we want to process it (ie. put it in the solution) because it could still
					// form part of the solution
					else {
						if( connectedEntry == null ) {
							connectedEntry = CreateGraphEntryFor( connectedElement );
						}

						connectedEntry.SetBestCost( bestEntry, totalCostToHere );
						AddSortedCandidate( connectedEntry );
					}
				}

			}

			private GraphEntry CreateGraphEntryFor( GraphElement graphElement ) {
				// The estimate is measured to the current target. The target entry is created
				// before any target is set, so it measures to itself.
				var graphEntry = new GraphEntry( graphElement, _targetEntry != null ?_targetEntry.graphElement : graphElement, _graph );
				_graphEntries[ graphElement ] = graphEntry;
				return graphEntry;
			}

			private GraphEntry GetCurrBestTestEntry() {
				return _sortedCandidateGraphEntries[ 0 ];
			}

			private List<GraphElement> ExtractSolution( GraphElement targetElement ) {
				List<GraphElement> solution = null;
				var targetEntry = GetEntryForElement( targetElement );
				if( ( targetEntry != null ) && ( targetEntry.bestCostVia != null ) ) {
					solution = new List<GraphElement>();
					// Follows bestCostVia back to the start, then reverses into start-to-target
					// order.
					for( ; targetEntry != null; targetEntry = targetEntry.bestCostVia ) {
						solution.Add( targetEntry.graphElement );
					}

					solution.Reverse();
				}
				return solution; 
			}

			private GraphEntry GetEntryForElement( GraphElement graphElement ) {
				GraphEntry graphEntry;
				_graphEntries.TryGetValue( graphElement, out graphEntry );
				return graphEntry;
			}

			// This will keep them ordered so that the best option of the bunch is always position 0
			private void AddSortedCandidate( GraphEntry newCandidateEntry ) {
				// A candidate whose estimated total isn't below the best known target cost is
				// dropped. As long as the estimate never exceeds the real cost, such a candidate
				// can't give a cheaper path.
				var targetBestCost = _targetEntry.currentBestPossibleTotalCost;
				// ...only want to add the entry to the sorted candidate list if
				// a. This target node has no known route, or
				// b. The new candidate has a better potential cost at getting us to the target
				if( ( _targetEntry.bestCostVia == null ) || ( newCandidateEntry.currentBestPossibleTotalCost < targetBestCost ) ) {
					// Candidates are kept in ascending order of estimated total. An equal entry
					// goes in at the index BinarySearch found.
					var arrayIndex = _sortedCandidateGraphEntries.BinarySearch( newCandidateEntry, new CandidateComparer() );
					if( arrayIndex < 0 ) {
						// This is what you'd expect from List.BinarySearch when the search object is not in list
						_sortedCandidateGraphEntries.Insert( ~arrayIndex, newCandidateEntry );
					}
					else {
						_sortedCandidateGraphEntries.Insert( arrayIndex, newCandidateEntry );
					}
				}
			}

			private void RemoveSortedCandidate( GraphEntry candidateEntry ) {
				// IndexOf matches by reference, since GraphEntry doesn't override Equals.
				var arrayIndex = _sortedCandidateGraphEntries.IndexOf( candidateEntry );
				// If we find the value, remove it
				if( arrayIndex >= 0 ) {
					_sortedCandidateGraphEntries.RemoveAt( arrayIndex );
				}
				// Otherwise, assume we have a stale entry and it's already been analysed, and ignore the object
			}

			private class GraphEntry {
				public GraphEntry( GraphElement graphElement, GraphElement targetElement, LazyGraph graph ) {
					m_graphElement = graphElement;
					// The estimate is computed once, at creation, and never refreshed.
					m_bestPossibleCostToTarget = targetElement != null ? graph.getLowestCostEstimateForMovementBetweenElementsFunc( graphElement, targetElement ) : 0;
					var connectedElements = graph.getElementsConnectedToElementFunc( graphElement );
					// Neighbours are fetched once per entry and then cached.
					m_connectedElements = connectedElements.AsReadOnly();
				}

				public void SetBestCost( GraphEntry viaEntry, float totalCostToHere ) {
					m_bestCostToHere = totalCostToHere;
					m_bestCostVia = viaEntry;
				}

				public float currentBestPossibleTotalCost {
					get { return bestCostToHere + bestPossibleCostToTarget; }
				}

				public float bestCostToHere {
					get { return m_bestCostToHere; }
				}

				public GraphEntry bestCostVia {
					get { return m_bestCostVia; }
				}

				public GraphElement graphElement {
					get { return m_graphElement; }
				}

				public float bestPossibleCostToTarget {
					get { return m_bestPossibleCostToTarget; }
				}

				public IList<GraphElement> connectedElements {
					get { return m_connectedElements; }
				}

				GraphElement m_graphElement;
				float m_bestPossibleCostToTarget;
				IList<GraphElement> m_connectedElements;
				public float m_bestCostToHere = 0;
				public GraphEntry m_bestCostVia = null;
			}

			private LazyGraph _graph;

			private List<GraphEntry>   _sortedCandidateGraphEntries = new List<GraphEntry>();
			private Dictionary<GraphElement, GraphEntry>   _graphEntries = new Dictionary<GraphElement, GraphEntry>();

			private class CandidateComparer : IComparer<GraphEntry> {
				public int Compare( GraphEntry lhs, GraphEntry rhs ) {
					// Lowest bestCostToHere plus estimate comes first.
					if( lhs.currentBestPossibleTotalCost < rhs.currentBestPossibleTotalCost ) {
						return -1;
					}
					else if( lhs.currentBestPossibleTotalCost == rhs.currentBestPossibleTotalCost ) {
						return 0;
					}
					return 1;
				}
			}

			private GraphEntry	 _targetEntry;
			private GraphEntry	 _startEntry;
		}
	}
}
