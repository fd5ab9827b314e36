/*
 * Maintains a fixed pool of Cloud views that stream across the background at a speed set by
 * whether the player is stationary and how they last travelled. Clouds start evenly spaced in
 * progress. Each view update pushes the current speed into every cloud and restarts finished
 * clouds just behind the youngest one, so the stream keeps an even gap without creating new
 * objects. Show and hide are forwarded to every cloud, and the first cloud's fade drives the
 * background gradient's alpha.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Player;
using GameResources.MapData;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace GameViews.Cloud
{
    public class Clouds : ShowHideViewBase
    {
        public GameObject cloudPrefab;
        public Sprite[] cloudSprites;
        public int numClouds = 15;

        const int kNumCloudImages = 6;
        const int kMaximumClouds = 15;
        const float kCloudScale = 1f;

        /// <summary>
        /// Slow drift quarters the speed the clouds receive, while the base speed keeps easing
        /// underneath it.
        /// </summary>
        public bool slowDrift {
            get { return _driftSpeedMultiplier < 1f; }
            set {
                if (value) {
                    _driftSpeedMultiplier = 0.25f;
                } else {
                    _driftSpeedMultiplier = 1f;
                }
            }
        }

        IList<Cloud> _clouds = new List<Cloud>();
        Image _backgroundGradient;
        uint _currCloudSpriteIndex;
        float _driftSpeedMultiplier = 1f;
        float _driftSpeed;

        protected override void OnShownValueChanged ()
        {
            foreach (var cloud in _clouds) {
                cloud.isShown = isShown;
            }
            // If the clouds are fully faded out when shown, the speed jumps straight to its target
            // rather than easing from an out-of-date value.
            if (isShown == true && GetShownAlpha() == 0f) {
                UpdateDriftSpeed(true);
            }
        }

        public override float GetShownAlpha ()
        {
            // The first cloud stands for the group, since every cloud gets the same show state and
            // fades at the same rate. First throws if the pool is empty.
            return _clouds.First().GetShownAlpha();
        }

        void Awake ()
        {
            CreateClouds();
            _backgroundGradient = gameObject.FindChildWithName("BackgroundGradient").GetComponent<Image>();
        }

        protected override void OnViewUpdate ()
        {
            UpdateDriftSpeed(false);
            // Finished clouds (progress exactly 1) are gathered for reuse while the loop tracks
            // the youngest cloud's progress.
            float minimumProgress = 1f;
            var availableClouds = new List<Cloud>();
            foreach (var cloud in _clouds) {
                cloud.driftSpeed = driftSpeed;
                float progress = cloud.progress;
                minimumProgress = Mathf.Min(minimumProgress, progress);
                if (progress == 1f) {
                    availableClouds.Add(cloud);
                }
            }

            // Each reset places a finished cloud one spacing behind the youngest. With 15 clouds
            // the spacing is about 0.067, so a youngest cloud at 0.1 causes one reset to about
            // 0.033, which is below the spacing and ends the loop. If every cloud is finished, the
            // minimum starts at 1 and several are restaged in a row.
            var spacing = 1f / numClouds;
            while (minimumProgress >= spacing && availableClouds.Count > 0) {
                var reset = minimumProgress - spacing;
                var nextCloud = availableClouds.Last();
                availableClouds.RemoveAt(availableClouds.Count - 1);
                nextCloud.Reset(reset);
                minimumProgress = reset;
            }

            // Update the color
            var gradientColor = _backgroundGradient.color;
            gradientColor.a = GetShownAlpha();
            _backgroundGradient.color = gradientColor;
            
            base.OnViewUpdate();
        }

        void CreateClouds ()
        {
            for (int i = 0; i < numClouds; i++) {
                // An initial progress of i / numClouds spreads the clouds evenly across the sky
                // from the start.
                float initialProgress = (float)i / (float)numClouds;
                _clouds.Add(CreateCloud(initialProgress));
            }
        }

        Cloud CreateCloud (float initialProgress)
        {
            var cloudGO = Instantiate(cloudPrefab, Vector3.zero, Quaternion.identity);
            cloudGO.transform.SetParentKeepingLocalTransform(transform);
            var cloud = cloudGO.GetComponent<Cloud>();
            cloud.progress = initialProgress;
            // Sprites are handed out in round-robin order, so with 6 sprites clouds 0 and 6 share
            // one. The array must not be empty.
            cloud.sprite = GetNextCloudSprite();
            cloud.driftSpeed = driftSpeed;
            return cloud;
        }

        Sprite GetNextCloudSprite ()
        {
            var cloudSpriteCount = cloudSprites.Length;
            var cloudSprite = cloudSprites[_currCloudSpriteIndex];
            _currCloudSpriteIndex = (_currCloudSpriteIndex + 1) % (uint)cloudSpriteCount;
            return cloudSprite;
        }

        void UpdateDriftSpeed (bool jumpToSpeed)
        {
            var defaultSpeed = 0f;
            // Stationary means a player exists and is in a city; with no player the clouds behave
            // as travelling.
            var stationary = player != null && player.currentCity != null;
            if (!stationary) {
                // Traveling
                const float fastSpeed = 3.0f;
                const float mediumSpeed = 1.5f;
                const float slowCloudSpeed = 0.5f;
                defaultSpeed = fastSpeed;

                // The transport type is mapped to a category. Medium categories give 1.5, slow
                // ones give 0.5, and anything else stays at 3.
                IList<string> slowSpeedTransportTypes = new List<string>() {"animals", "mechanical animals", "steamships"};
                IList<string> mediumSpeedTransportTypes = new List<string>() {"carriages", "inventions", "airships", "boats"};
                var mostRecentTransportType = player != null ? player.mostRecentTransportType : null;
                var transportCategory = mapData.TransportCategoryFromTransportType(mostRecentTransportType);
                if (mediumSpeedTransportTypes.Contains(transportCategory)) {
                    defaultSpeed = mediumSpeed;
                } else if (slowSpeedTransportTypes.Contains(transportCategory)) {
                    defaultSpeed = slowCloudSpeed;
                }

                // Yikes, hack
                IList<string> fastSpeedTransportTypes = new List<string>() {"Hydrofoil"};
                if (fastSpeedTransportTypes.Contains(mostRecentTransportType)) {
                    defaultSpeed = mediumSpeed;
                }
            } else {
                defaultSpeed = 0.2f; // Stationary
            }
            
            // Jumping sets the speed outright; otherwise it moves toward the target at a rate
            // scaled by the frame's deltaTime.
            if (jumpToSpeed) {
                _driftSpeed = defaultSpeed;
            } else {
                _driftSpeed = Utils.Maths.MoveTowards(_driftSpeed, defaultSpeed, UnityEngine.Time.deltaTime);
            }
        }

        float driftSpeed { get { return _driftSpeedMultiplier * _driftSpeed; } }
        static IPlayer player { get { return Game.Static.player; } }
        static ICloudView cloudView { get { return Static.cloudView; } }
        static IMapData mapData { get { return GameResources.Static.mapData; } }
    }
}
