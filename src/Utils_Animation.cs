using UnityEngine;


public static partial class Utils {
	public static partial class Animation {
		/// <summary>
		/// Moves value toward target. Speed is capped by maxSpeed, and changes of speed are capped
		/// by maxAcceleration per second, so the value slows down in time to stop at the target.
		/// Call Update once per frame.
		/// </summary>
		public class SmoothFollowFloat {
			public SmoothFollowFloat( float value, float maxSpeed, float maxAcceleration, float speed = 0 ) {
				this.value = value;
				this.speed = speed;

				this.maxSpeed = maxSpeed;
				this.maxAcceleration = maxAcceleration;
			}

			public float value {
				get { return _value; }
				private set { _value = value; }
			}
			
			public float target {
				get { return _target; }
				set { _target = value; }
			}

			public float speed {
				get { return _speed; }
				set { _speed = value; }
			}

			public float maxSpeed {
				get { return _maxSpeed; }
				set { _maxSpeed = value; }
			}

			public float maxAcceleration {
				get { return _maxAcceleration; }
				set { _maxAcceleration = value; }
			}

			public void Update( float deltaTime ) {
				var offset = target - value;

				// Nothing to do when we're already at the target
				if( offset == 0 ) {
					return;
				}

				// Position reached if we keep the same speed
				var max_possible_distance = value + deltaTime * speed;

				// The target clamped to the range we'd cover at the current speed
				var clamped_target = Mathf.Clamp( target, Mathf.Min( value, max_possible_distance ), Mathf.Max( value, max_possible_distance ) );
				
				// Distance left to go to target beyond clampedTarget
				var bound = target - clamped_target;

				// The more we're off - the more we want to speed up to simulate a tension spring
				var max_speed_at_offset = MaxSpeedAtOffset( bound );
				// When the target is within this frame's reach, bound is zero, so the wanted speed
				// is zero and the value brakes.
				var max_speed = Mathf.Min( maxSpeed, max_speed_at_offset );

				// Direction is essentially the +ve/-ve sign on the speed we want
				var speed_sign = ( offset > 0 ) ? max_speed : -max_speed;

				var acceleration_over_dt = maxAcceleration * deltaTime;

				// Apply acceleration deltas. Calculate the new speed
				var new_speed = Mathf.Clamp( speed_sign, speed - acceleration_over_dt, speed + acceleration_over_dt );

				// 0.5f to get the average of the current and new speeds
				var average_speed = 0.5f * ( new_speed + speed );

				// Using the average speed gives a better estimate of the position over the frame
				var new_position = value + average_speed * deltaTime;

				// Allows 1% over one frame's speed change, so speeds sitting right at the limit
				// still pass the snap test.
				var scale_bias = 1.01f;
				var peak_range = scale_bias * acceleration_over_dt;

				// Snap to the target once we're close enough and slow enough
				if( ( clamped_target == target ) &&
					( Mathf.Abs( speed_sign - speed ) <= peak_range ) &&
					( Mathf.Abs( speed ) <= peak_range ) ) {
					speed = 0;
					value = target;
				}
				else {
					speed = new_speed;
					value = new_position;
				}
			}

			// Think of this as v = sqrt(2* a * x)
			// i.e. how much speed would you have if you were to accelerate towards x
			private float MaxSpeedAtOffset( float offset ) {
				// sign * bound is never negative for a non-zero offset, so Sqrt always gets a
				// valid input. For example, maxAcceleration 2 and offset 4 give sqrt(16) = 4.
				var sign = ( offset > 0 ) ? maxAcceleration : -maxAcceleration;

				var bound = offset;

				var speed = Mathf.Sqrt( 2 * sign * bound );

				return speed;
			}

			private float _value;
			private float _target;
			private float _speed;

			private float _maxSpeed;
			private float _maxAcceleration;
		}
	}
}
