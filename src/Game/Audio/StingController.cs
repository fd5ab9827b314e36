using System;
using UnityEngine;
using System.Collections.Generic;
using GameResources.MapData;
using GameResources;
using Game.Player;
using Time = Utils.Time;

namespace Game.Audio {
  /// <summary>
  /// Plays a city sting when the PlayerArrivedAtCity event fires, at most once per
  /// kAverageStingLength, rotating through that city's clips.
  /// </summary>
  public class StingController : MonoBehaviour {
    // Stings are played as one-shots, so several city stings can play over one another.

    private EventHandler<DynamicEvent.Args> _playerArrivedAtCityHandler;
    private AudioSource _audioSource;
    private int _playCount;

    // -1 days since we don't want to delay the first sting!
    private Time _lastStingTime = Time.ForDays(-1);
    public static readonly Time kAverageStingLength = Time.ForSeconds(12);

    /// <summary>
    /// Measured in unscaled time, so pausing or slowing game time does not hold back the next
    /// sting.
    /// </summary>
    public Time timeSinceLastSting => currentTime - _lastStingTime;
    private Time currentTime => Time.unscaledTime;

    void Awake() {
      _playerArrivedAtCityHandler = DynamicEvent.AddListener("PlayerArrivedAtCity", (src, args) => {
        OnPlayerArrivedAtCity(args.data);
      });

      _audioSource = GetComponent<AudioSource>();
    }

    void OnDestroy() {
      // The same delegate stored in Awake must be passed here, or the listener is never removed.
      DynamicEvent.RemoveListener("PlayerArrivedAtCity", _playerArrivedAtCityHandler);
    }

    void OnPlayerArrivedAtCity(IDictionary<string, object> userData) {
      ICityInfo city = (ICityInfo) userData["city"];
      PlayStingForCity(city);
    }

    void PlayStingForCity(ICityInfo city) {
      if (Constants.kDisableStings) {
        return;
      }

      // The timestamp is taken before the London check and before clips are known, so a skipped or
      // silent arrival still starts the cooldown.
      if (city != null && timeSinceLastSting > kAverageStingLength) {
        // Don't allow temporary double-flicker when entering/exiting cities that are close together
        _lastStingTime = currentTime;

        // Don't play the London sting while the player has not yet visited more than one city.
        if (city.isLondon && player.numberOfCitiesVisited <= 1) {
          return;
        }

        IList<AudioClip> clips = stingData.AudioStingsForCity(city);
        int numberOfStings = clips != null ? clips.Count : 0;

        if (clips != null && clips.Count > 0) {
          // Each time play a different one, going round & round.
          int stingIndex = _playCount % numberOfStings;

          _audioSource.PlayOneShot(clips[stingIndex]);

          _playCount++;
        }
      }
    }

    static IPlayer player => Static.player;
    static IAudioStingData stingData => GameResources.Static.audioStingData;
  }
}
