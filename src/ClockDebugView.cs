/*
 * Builds the clock's debug text each time it is read. It shows the current time, the speed in both
 * directions, the dominant layer, then one line per clock layer, and ends with the engine's time
 * scale. All values come from the shared clock returned by the static property.
 */
using GameData;

public class ClockDebugView : DebugViewTextBase
{
	public override string viewName { get { return "Clock"; } }

	protected override string debugText
	{
		get
		{
			var time = clock.currentTime;
			var speed = clock.realSecondsPerHour;
			var hoursPerReal = 1/speed;
			var dominantLayer = clock.currentDominantLayer;

			var str = "Clock Info\n\n";
			str += "Current Time: " + ClockDebugView.StringForTime(time) + "\n";
			str += "Real Secs Per Game Hour: " + speed.ToString("0.00") + "\n";
			// Below one game hour per real second the rate is shown in minutes instead, so a speed
			// of 30 gives 1/30 hours, printed as 2.00.
			if (hoursPerReal >= 1) {
				str += "Game Hours Per Real Sec: " + hoursPerReal.ToString("0.00") + "\n";
			}
			else
			{
				var minutesPerReal = hoursPerReal*60;
				str += "Game Mins Per Real Sec: " + minutesPerReal.ToString("0.00") + "\n";
			}
			str +="Current Dominant Layer: " + dominantLayer.ToString() + "\n";
			str += "\n";

			// Lists every enum value, so inactive layers appear too.
			var timeLayers = (ClockLayer[])System.Enum.GetValues(typeof(ClockLayer));
			foreach (var layer in timeLayers) {
				var layerActive = clock.IsLayerActive(layer);
				// "> " marks the dominant layer, "-  " other active layers, and blanks keep
				// inactive names aligned.
				var prefix = (layer == dominantLayer) ? "> " : ((layerActive) ? "-  " : "   ");
				str += prefix + layer.ToString();
				if (layerActive) {
					var layerCompletionTime = clock.LayerCompletionTime(layer);
					var layerSpeed = clock.SpeedOnLayer(layer);
					str += ", Completion Time: " + ClockDebugView.StringForTime(layerCompletionTime) +
						", Real Seconds Per Game Hour For Layer: " + layerSpeed.ToString("0.00");
				}
				str += "\n";
			}

			str += "UnityEngine.Time.Timescale: " + UnityEngine.Time.timeScale.ToString() + "\n";

			return str;
		}
	}

	private static string StringForTime(Utils.Time time)
	{
		return 
			time.days + "d " +
			time.hoursPart.hours + "h " +
			time.minutesPart.minutes + "m";
	}

	private static IClock clock { get { return Static.clock; } }
}
