// Stand-in for the Unity engine's AnimationCurve and Keyframe (a curve of keys, evaluated by cubic Hermite segments).
using System.Linq;

namespace UnityEngine {
	/// <summary>
	/// Holds no inWeight, outWeight or weightedMode, so every segment is the plain Hermite form.
	/// Unity's keyframes can also carry tangent weights.
	/// </summary>
	public struct Keyframe {
		float m_Time;
		float m_Value;
		float m_InTangent;
		float m_OutTangent;

		public Keyframe( float time, float value ) : this( time, value, 0f, 0f ) {
		}

		public Keyframe( float time, float value, float inTangent, float outTangent ) {
			m_Time = time;
			m_Value = value;
			m_InTangent = inTangent;
			m_OutTangent = outTangent;
		}

		public float time { get { return m_Time; } set { m_Time = value; } }
		public float value { get { return m_Value; } set { m_Value = value; } }
		public float inTangent { get { return m_InTangent; } set { m_InTangent = value; } }
		public float outTangent { get { return m_OutTangent; } set { m_OutTangent = value; } }
	}

	/// <summary>
	/// Has no preWrapMode or postWrapMode, so Evaluate always holds the end values outside the
	/// keys, where Unity follows those settings. There is also no AddKey, MoveKey or RemoveKey.
	/// </summary>
	public class AnimationCurve {
		Keyframe[] m_Keys;

		public AnimationCurve( params Keyframe[] keys ) {
			this.keys = keys;
		}

		public AnimationCurve() : this( new Keyframe[0] ) {
		}

		// A copy of the keys, in time order.
		public Keyframe[] keys {
			get { return (Keyframe[])m_Keys.Clone(); }
			set {
				Keyframe[] sorted = value == null ? new Keyframe[0] : (Keyframe[])value.Clone();
				// Stable sort by time.
				m_Keys = sorted.OrderBy( k => k.time ).ToArray();
			}
		}

		public int length { get { return m_Keys.Length; } }

		// Outside the keys the curve holds the first/last value (clamped wrap).
		public float Evaluate( float time ) {
			if( m_Keys.Length == 0 ) return 0f;
			Keyframe first = m_Keys[0], last = m_Keys[m_Keys.Length - 1];
			if( time <= first.time ) return first.value;
			if( time >= last.time ) return last.value;
			int i = 1;
			while( m_Keys[i].time < time ) i++;
			Keyframe k0 = m_Keys[i - 1], k1 = m_Keys[i];
			float dt = k1.time - k0.time;
			if( dt <= 0f ) return k1.value;
			if( float.IsInfinity( k0.outTangent ) || float.IsInfinity( k1.inTangent ) ) return k0.value;
			float s = ( time - k0.time ) / dt;
			float s2 = s * s, s3 = s2 * s;
			float h00 = 2f * s3 - 3f * s2 + 1f;
			float h10 = s3 - 2f * s2 + s;
			float h01 = -2f * s3 + 3f * s2;
			float h11 = s3 - s2;
			return h00 * k0.value + h10 * dt * k0.outTangent + h01 * k1.value + h11 * dt * k1.inTangent;
		}

		public static AnimationCurve Linear( float timeStart, float valueStart, float timeEnd, float valueEnd ) {
			if( timeStart == timeEnd ) return new AnimationCurve( new Keyframe( timeStart, valueStart ) );
			float slope = ( valueEnd - valueStart ) / ( timeEnd - timeStart );
			return new AnimationCurve( new Keyframe( timeStart, valueStart, 0f, slope ), new Keyframe( timeEnd, valueEnd, slope, 0f ) );
		}

		public static AnimationCurve EaseInOut( float timeStart, float valueStart, float timeEnd, float valueEnd ) {
			if( timeStart == timeEnd ) return new AnimationCurve( new Keyframe( timeStart, valueStart ) );
			return new AnimationCurve( new Keyframe( timeStart, valueStart, 0f, 0f ), new Keyframe( timeEnd, valueEnd, 0f, 0f ) );
		}
	}
}
