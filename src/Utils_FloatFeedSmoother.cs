/*
 * Smooths a per-frame sum over a window of recent frames. Values added during a frame accumulate
 * in the last slot of the list. Update closes that frame by appending a fresh zero and dropping
 * the oldest slot beyond maxSmoothFrames + 1. smoothedValue averages only the closed frames,
 * weighting them linearly from _oldFrameWeighting for the oldest up to 1 for the newest.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static partial class Utils {
	public class FloatFeedSmoother {
		public FloatFeedSmoother( uint maxSmoothFrames, float oldFrameWeighting ) : this( maxSmoothFrames ) {
			_oldFrameWeighting = oldFrameWeighting; 
		}

		public FloatFeedSmoother( uint maxSmoothFrames ) {
			_maxSmoothFrames = maxSmoothFrames;
			// One extra slot holds the frame still being accumulated, so the window keeps
			// maxSmoothFrames closed frames alongside it.
			int numValues = (int)maxSmoothFrames + 1;
			_values = new List< float >( numValues );
			for( int i = 0; i < numValues; i++ ) {
				_values.Add( 0 );
			}
		}

		public uint maxSmoothFrames {
			get { return _maxSmoothFrames; }
		}

		public void AddValue( float value ) {
			currentFrameValue = currentFrameValue + value;
		}

		public float currentFrameValue {
			get { return _values.Last(); }
			private set { _values[ _values.Count - 1 ] = value; }
		}

		public void Update() {
			_values.Add( 0 );
			if( _values.Count > maxSmoothFrames + 1 ) {
				_values.RemoveAt( 0 );
			}
		}

		public float smoothedValue {
			get {
				var numValues = _values.Count - 1;
				var value = 0.0f;
				var totalWeights = 0.0f;
				for( int i = 0; i < numValues; i++ ) {
					// With 3 closed frames and a weighting of 0.5, the weights for i = 0, 1, 2 are
					// 0.5, 0.75 and 1, and the weighted sum is divided by 2.25. With the default
					// weighting of 1, this is a plain mean.
					var weight = Mathf.Lerp( _oldFrameWeighting, 1, i / ( numValues - 1.0f ) );
					totalWeights += weight;
					value += weight * _values[ i ];
				}
				value = value / totalWeights;
				return value;
			}
		}

		IList< float > _values;

		uint _maxSmoothFrames;
		float _oldFrameWeighting = 1.0f;
	}
}
