/*
 * Base for journeys that supplies the two endpoints and works out from their x coordinates whether
 * the journey crosses the date line.
 */
using UnityEngine;

namespace GameResources.MapData {
	public abstract class JourneyInfoBase {
		public abstract ICityInfo startCity {
			get;
		}

		public abstract ICityInfo destinationCity {
			get;
		}

		public bool crossesDateLine {
			get {
				float fromLong = this.startCity.location.x;
				float toLong = this.destinationCity.location.x;

				float wrappedToLong = Utils.Maths.Wrap(toLong - fromLong, -0.5f, 0.5f);
				float unwrappedToLong = toLong - fromLong;

				// The offset from start to destination is negative before wrapping but positive
				// after it, so the shorter way round passes the wrap edge.
				if (wrappedToLong > 0 && unwrappedToLong < 0) {
					// wrapping
					return true;
				}
				return false;
			}
		}
	}
}
