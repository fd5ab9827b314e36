/*
 * Parses one audioscape element from JSON with defaults of volume 1, the whole day when "hours" is
 * absent, a one-hour fade and optional flags and random range in hours. Its clip is loaded from
 * Audio/Audioscapes/<name>; if none has that exact name, numbered variants name_1, name_2 and so
 * on are loaded until the first one missing.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Resource = Utils.Resource;
using Time = Utils.Time;

namespace GameResources { 
	class AudioscapeElement : IAudioscapeElement {
		private string _name;
		private float _volume;
		private Time _timeStart;
		private Time _timeEnd;
		private Time _fadeTime;
		private IList<AudioClip> _clips = new List<AudioClip>();
		private bool _onStart;
		private bool _onStep;
		private IList<Time> _randomRange;

		public AudioscapeElement(string name, JToken data) {
			_name = name;
			_volume = data.ChildAsObject<float>("volume", 1f);
			// "hours" is read as [start, end] in whole hours; only the first two entries are used.
			var timeRange = data.ChildAsObject<IList<int>>("hours");
			if ( timeRange != null ) {
				_timeStart = Time.ForHours(timeRange[0]);
				_timeEnd = Time.ForHours(timeRange[1]);
			} else {
				_timeStart = Time.zero;
				_timeEnd = Time.ForDays(1);
			}
			_fadeTime = Time.ForHours(data.ChildAsObject<float>("fade", 1f));
			_onStart = data.ChildAsObject<bool>("onStart", false);
			_onStep = data.ChildAsObject<bool>("on-footstep");

			var rrValue = data.ChildAsObject<IList<float>>("randomRange");
			if ( rrValue != null ) {
				// Stored as a min and max pair; randomRangeMin and randomRangeMax return zero when
				// it is absent.
				_randomRange = new List<Time>{Time.ForHours(rrValue[0]), Time.ForHours(rrValue[1])};
			}

			// Relies on _name being set above, since clipPath is built from name.
			var clip = Resources.Load<AudioClip>(clipPath);
			if ( clip != null ) {
				_clips.Add(clip);
			} else {
				int index = 1;
				// Stops at the first gap: with only name_1 and name_3 present one clip loads, and
				// with neither the list stays empty.
				while (true) {
					var clipIndexPath = clipPath + "_" + index;
					var nextClip = Resources.Load<AudioClip>(clipIndexPath);
					if ( nextClip != null ) {
						_clips.Add(nextClip);
						index++;
					} else {
						break;
					}
				}
			}
		}

		#region IAudioscapeElement interface

		public string name => _name;

		public float volume => _volume;

		public Time timeStart => _timeStart;

		public Time timeEnd => _timeEnd;

		public Time fadeTime => _fadeTime;

		public bool onStart => _onStart;

		/// <summary>
		/// Continuous means the element has no start, footstep or random-range trigger.
		/// </summary>
		public bool continuous => !onStart && !_onStep && _randomRange == null;

		public bool onStep => _onStep;

		public bool hasRandomRange => _randomRange != null;

		public Time randomRangeMin => hasRandomRange ? _randomRange[0] : Time.zero;

		public Time randomRangeMax => hasRandomRange ? _randomRange[1] : Time.zero;

		public IList<AudioClip> clips => _clips.AsReadOnly();

		#endregion

		private string clipPath => Resource.PathCombine("Audio/Audioscapes", name);
	}
}
