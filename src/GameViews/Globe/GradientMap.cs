/*
 * Blends a stack of named gradient textures into one composite texture, which shaders sample by
 * usage column and time-of-day row. Each layer is wrapped in InternalLayerInfo and kept in
 * layerInfos, ordered by priority, with the base layer added in Awake at index 0. Replacing or
 * removing a layer marks the old entry as dying instead of dropping it, and Update fades it to
 * zero before removing it. Each Update steps all opacities first and then, if the state is dirty,
 * queues a deferred task that layers every texture by its current opacity into a RenderTexture.
 * Lookups by usage name skip dying entries, so the current layer is the first non-dying match.
 */
using Game;
using GameViews.Globe;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace GameViews.Globe
{
    public class GradientMap : MonoBehaviour, IGradientMap
    {
        public GradientMapEntry[] baseGradientMaps;
        /// <summary>
        /// Order sets priority: the name at position i scores i+1, names not listed score 0, and
        /// the base layer scores -1.
        /// </summary>
        public string[] prioritisedLayerUsageNames;

        /// <summary>
        /// Holds either a RenderTexture built by UpdateCompositeGradientMap or, when there are no
        /// layers, the base texture named by defaultGradientMapName.
        /// </summary>
        private Texture combinedGradient;

        public string defaultGradientMapName = "default";

        private string defaultGradientMapLayerName = "baseDefault";

        private object _gradientMapUpdateLock = new object();

        /// <summary>
        /// Reused across rebuilds instead of allocating a new list each time.
        /// </summary>
        private List<Utils.Texture.InputBlendTexture> _updateCompositeGradientMapBlendTextures = new List<Utils.Texture.InputBlendTexture>();

        private List<InternalLayerInfo> layerInfos = new List<InternalLayerInfo>();

        public int numUsageTypes
        {
            get
            {
                // Counts the UsageType members (four), and each member gets an equal horizontal
                // slice of the composite.
                return Enum.GetValues(typeof(UsageType)).Length;
            }
        }

        public Texture currentGradient
        {
            get
            {
                if(combinedGradient == null)
                {
                    // Builds the composite on first access, so callers can read it before the
                    // first Update.
                    UpdateCompositeGradientMap();
                }
                return combinedGradient;
            }
        }

        #region Lifecycle

        public void Awake()
        {
            // set up the base layer
            var baseLayer = new GradientLayerInfo();
            baseLayer.gradientMapName = defaultGradientMapName;
            baseLayer.desiredOpacity = 1f;
            baseLayer.desiredOpacityBlendTime = 0f;
            baseLayer.layerUsageName = defaultGradientMapLayerName;

            // Goes to index 0 because CalculateUsageTypeLayerInsertLocation returns 0 for the base
            // name. A blend time of 0 makes it jump to full opacity on the first Update.
            AddLayer(baseLayer);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Converts a gradient map type to a UV range that references an area on a the combined gradient map.
        /// </summary>
        /// <returns>The for usage.</returns>
        /// <param name="type">Type.</param>
        /// <param name="timeOfDay">Time of day.</param> A value between 0 and 1, where 0 means midnight and 1 means one day earlier than midnight.
        public Range RangeForUsage(UsageType type, float timeOfDay)
        {
            Range range = new Range();

            // calculate x coordinate horizontal range
            float pixelsPerType = 1.0f / (float)numUsageTypes;

            int typeInt = (int)type;

            Texture gradientMap = currentGradient;
            if (gradientMap != null)
            {
                // calculate y coordinate
                float texHalfSinglePixelWidth = 0.5f / gradientMap.width;
                float texHalfSinglePixelHeight = 0.5f / gradientMap.height;

                // A half-texel inset keeps samples on texel centres. For a height of 64 the inset
                // is 0.0078125, so timeOfDay 0 gives y 0.0078 and timeOfDay 1 gives y 0.9922.
                float y = Mathf.Lerp(texHalfSinglePixelHeight, 1.0f - texHalfSinglePixelHeight, timeOfDay);

                range.texCoordMin = new Vector2(pixelsPerType * typeInt + texHalfSinglePixelWidth, y);
                // Example: Sea (2) with width 64 spans u 0.5 + 0.0078 = 0.5078 to 0.75 − 0.0078 =
                // 0.7422, all on one row y.
                range.texCoordMax = new Vector2(pixelsPerType * (typeInt + 1) - texHalfSinglePixelWidth, y);
            }

            // With no texture, both coordinates stay at their default zero vectors.
            return range;
        }

        public GradientLayerInfo GetLayerInfoForUsage(string layerUsageName)
        {
            int index = FindCurrentLayerIndexForUsageType(layerUsageName);
            // FindCurrentLayerIndexForUsageType returns Count to mean not found.
            if (index != layerInfos.Count())
            {
                return layerInfos[index].userLayerInfo;
            }
            return null;
        }

        public string GradientNameForUsage(string layerUsageName)
        {
            GradientLayerInfo info = GetLayerInfoForUsage(layerUsageName);
            if (info != null)
            {
                return info.gradientMapName;
            }
            return null;
        }

        /// <summary>
        /// Sets a layer.
        /// </summary>
        /// <returns><c>true</c>, if there was already a layer witht he same usage name, <c>false</c> otherwise.</returns>
        /// <param name="layerInfo">The layer definition.</param>
		public bool AddLayer(GradientLayerInfo layerInfo)
        {
            bool hasOldLayer = false;

            var newLayer = new InternalLayerInfo(layerInfo, this);
            int existingLayerIdx = FindCurrentLayerIndexForUsageType(layerInfo.layerUsageName);
            if (existingLayerIdx != layerInfos.Count())
            {
                hasOldLayer = true;
                // An equivalent layer changes nothing, yet the method still returns true and the
                // new wrapper is discarded.
                if (!AreLayerInfosEquiv(layerInfo, layerInfos[existingLayerIdx].userLayerInfo))
                {
                    layerInfos[existingLayerIdx].isDying = true;
                    // The old layer fades out over the new layer's blend time, not over its own.
                    layerInfos[existingLayerIdx].dyingFadeTime = layerInfo.desiredOpacityBlendTime;
                    // Inserting at the old index puts the new layer into the same priority slot,
                    // just ahead of the dying one. It starts at opacity 0 and fades in.
                    layerInfos.Insert(existingLayerIdx, newLayer);
                    MarkCompositeGradientMapDirty();
                }
            }
            else
            {
                // A usage name not seen before is placed by priority instead.
                int infoInsertLocation = CalculateUsageTypeLayerInsertLocation(layerInfo.layerUsageName);
                layerInfos.Insert(infoInsertLocation, newLayer);
                MarkCompositeGradientMapDirty();
            }
            return hasOldLayer;
        }

        public bool RemoveLayerWithUsage(string layerUsageName, float fadeTime)
        {
            int index = FindCurrentLayerIndexForUsageType(layerUsageName);
            if (index != layerInfos.Count())
            {
                // The layer stays in the list until its opacity reaches 0. Update marks the
                // composite dirty while it fades.
                layerInfos[index].isDying = true;
                layerInfos[index].dyingFadeTime = fadeTime;
                return true;
            }
            return false;
        }

        public string GetCurrentGradientNameForUsageLayer(string layerUsageName)
        {
            int currentLayerIndex = FindCurrentLayerIndexForUsageType(layerUsageName);
            if (currentLayerIndex != layerInfos.Count())
            {
                var current = layerInfos[currentLayerIndex];
                return current.userLayerInfo.gradientMapName;
            }
            // Returns string.Empty here, whereas GradientNameForUsage returns null.
            return string.Empty;
        }

        public void SetOpacityOfLayer(string layerUsageName, float opacity, float fadeTime)
        {
            int currentLayerIndex = FindCurrentLayerIndexForUsageType(layerUsageName);
            // With no current layer of that name, the index equals Count and the indexer throws
            // ArgumentOutOfRangeException.
            var current = layerInfos[currentLayerIndex];
            // Edits the caller's GradientLayerInfo in place. Update then moves the current opacity
            // toward the new target over fadeTime.
            current.userLayerInfo.desiredOpacity = opacity;
            current.userLayerInfo.desiredOpacityBlendTime = fadeTime;
        }

        public Texture2D FindBaseGradientMapWithName(string name)
        {
            // The first entry with the name wins; the result is null when none matches.
            foreach (GradientMapEntry gradientMapEntry in baseGradientMaps)
            {
                if (gradientMapEntry.name == name)
                {
                    return gradientMapEntry.gradientMap;
                }
            }
            return null;

        }
        #endregion

        #region Private Methods

        // destroy dying layers if done dying
        public void Update()
        {
            // Opacities are stepped before the rebuild, so this frame's composite uses them.
            UpdateLayerInfos(Time.deltaTime);
            UpdateCompositeGradientMap();
        }

        void UpdateLayerInfos(float deltaTime)
        {
            IList<InternalLayerInfo> layersToRemove = null;
            foreach (var layerInfo in layerInfos)
            {
                bool dirty = layerInfo.Update(deltaTime);
                if (dirty)
                {
                    MarkCompositeGradientMapDirty();
                }
                // Removals are collected and applied after the loop, because changing a List
                // during foreach throws InvalidOperationException.
                if (layerInfo.isDying && layerInfo.currentOpacity == 0f)
                {
                    if (layersToRemove == null)
                    {
                        layersToRemove = new List<InternalLayerInfo>();
                    }
                    layersToRemove.Add(layerInfo);
                }
            }
            if (layersToRemove != null)
            {
                foreach (var layerToRemove in layersToRemove)
                {
                    layerInfos.Remove(layerToRemove);
                }
            }
        }

        void UpdateCompositeGradientMap()
        {
            lock (_gradientMapUpdateLock)
            {
                if (isCompositeGradientMapDirty)
                {
                    if (layerInfos.Count() > 0)
                    {
                        RenderTexture combinedGradientRenderTexture = null;

                        List<Utils.Texture.InputBlendTexture> blendTextures = _updateCompositeGradientMapBlendTextures;
                        blendTextures.Clear();

                        foreach (var layerInfo in layerInfos)
                        {
                            Utils.Texture.InputBlendTexture blendTexture = new Utils.Texture.InputBlendTexture();
                            blendTexture.blendWeight = layerInfo.currentOpacity;
                            blendTexture.texture = layerInfo.GetAssociatedGradientMap();
                            blendTextures.Add(blendTexture);
                        }

                        // The first layer, normally the base one, sets the size of the output.
                        Texture2D originalBaseGradient = blendTextures.First().texture;
                        int gradientWidth = originalBaseGradient.width;
                        int gradientHeight = originalBaseGradient.height;

                        RenderTexture currTexRenderTexture = (combinedGradient as RenderTexture);
                        // Reuses the existing RenderTexture when its size matches; otherwise a new
                        // one is allocated.
                        if (currTexRenderTexture == null || combinedGradient.width != gradientWidth || combinedGradient.height != gradientHeight)
                        {
                            combinedGradientRenderTexture = new RenderTexture(gradientWidth, gradientHeight, 0);
                        }
                        else
                        {
                            combinedGradientRenderTexture = currTexRenderTexture;
                        }

						// The blend runs later through DeferredRenderTask. combinedGradient is
						// assigned right away, so readers get the target before this pass has
						// filled it.
						DeferredRenderTask.AddTask(()=>{
							Utils.Texture.LayerTextures(blendTextures.ToArray(), combinedGradientRenderTexture);
						});

                        combinedGradient = combinedGradientRenderTexture;
                    }
                    else
                    {
                        // With no layers, the raw base texture is used directly.
                        combinedGradient = FindBaseGradientMapWithName(defaultGradientMapName);
                    }
                    // Clears only the stored flag. The getter still reports dirty while the
                    // texture is null or not created.
                    isCompositeGradientMapDirty = false;
                }
            }
        }

        int FindCurrentLayerIndexForUsageType(string layerUsageType)
        {
            int count = layerInfos.Count();
            for (int i = 0; i < count; i++)
            {
                InternalLayerInfo layer = layerInfos[i];
                if (!layer.isDying)
                {
                    if (layer.userLayerInfo.layerUsageName == layerUsageType)
                    {
                        return i;
                    }
                }
            }
            // return count if we don't have a current layer of that type
            return count;
        }

        // important layers have a high priority, low index in layerInfos
        // The default gradient map is the most important layer (lowest index)
        int CalculatePriorityForUsageType(string layerUsageType)
        {
            if (layerUsageType == defaultGradientMapLayerName)
            {
                // The base layer always sorts ahead of everything else.
                return -1;
            }
            int count = prioritisedLayerUsageNames.Count();
            for (int i = 0; i < count; i++)
            {
                string name = prioritisedLayerUsageNames[i];
                if (layerUsageType == name)
                {
                    return i + 1;
                }
            }
            // Example with prioritisedLayerUsageNames ["weather", "night"]: base gives -1, an
            // unlisted name gives 0, weather gives 1 and night gives 2.
            return 0;
        }

        // default gradient maps come first, lowest index in list
        int CalculateUsageTypeLayerInsertLocation(string layerUsageType)
        {
            if (layerUsageType == defaultGradientMapLayerName)
            {
                return 0;
            }
            int newLayerPriority = CalculatePriorityForUsageType(layerUsageType);
            int layerInfoCount = layerInfos.Count;
            for (int i = 0; i < layerInfoCount; i ++)
            {
                InternalLayerInfo layerInfo = layerInfos[i];
                int layerPriority = CalculatePriorityForUsageType(layerInfo.userLayerInfo.layerUsageName);
                // The new layer goes before the first layer with an equal or higher score. Adding
                // an unlisted name to [base, weather, night] puts it at index 1, and among equal
                // scores the newest comes first.
                if (newLayerPriority <= layerPriority)
                {
                    return i;
                }
            }
            return layerInfoCount;
        }

        void MarkCompositeGradientMapDirty()
        {
            isCompositeGradientMapDirty = true;
        }

        // This is not a proper comparision of layer info, it is a specific test for our usage case
        bool AreLayerInfosEquiv(GradientLayerInfo lhs, GradientLayerInfo rhs)
        {
            // Compares the float fields exactly, so any difference in opacity or blend time counts
            // as a change.
            bool ret = lhs.desiredOpacity == rhs.desiredOpacity;
            ret = ret && lhs.gradientMapName == rhs.gradientMapName;
            ret = ret && lhs.desiredOpacityBlendTime == rhs.desiredOpacityBlendTime;
            ret = ret && lhs.layerUsageName == rhs.layerUsageName;
            return ret;
        }

        bool isCompositeGradientMapDirty
        {
            get
            {
                if (combinedGradient == null)
                {
                    // Nothing has been built yet.
                    return true;
                }

                RenderTexture renderTexture = combinedGradient as RenderTexture;
                if (renderTexture != null && !renderTexture.IsCreated())
                {
                    // Unity's IsCreated is false when the RenderTexture's hardware resource
                    // doesn't exist, so its contents must be rendered again.
                    return true;
                }

                return _isCompositeGradientMapDirty;
            }
            set
            {
                _isCompositeGradientMapDirty = value;
            }
        }

        #endregion

        #region Internal Types

        /// <summary>
        /// Starts true, so the first access or Update builds the composite.
        /// </summary>
        private bool _isCompositeGradientMapDirty = true;

        /// <summary>
        /// Used internally by GradientMap. Information about a gradient layer. It holds fading state that we don't
        /// want published in the interface.
        /// </summary>
        private class InternalLayerInfo
        {

            public GradientLayerInfo userLayerInfo;

            /// <summary>
            /// Some kind of fading may be occuring, we track the current opacity through explicit steps here.
            /// </summary>
            public float currentOpacity;

            /// <summary>
            /// Set when the layer is replaced or removed. It then fades to 0 over dyingFadeTime and
            /// is removed by UpdateLayerInfos.
            /// </summary>
            public bool isDying;

            public float dyingFadeTime;

            /// <summary>
            /// The gradient map associated with this layer info. It gets cached here in order to detect disappearing
            /// gradient maps from the base gradient map such that we don't look up the gradient map by name every frame.
            /// </summary>
            Texture2D cachedGradientMap;

            GradientMap owner;

            public InternalLayerInfo(GradientLayerInfo layerInfo, GradientMap owner)
            {
                userLayerInfo = layerInfo;
                this.owner = owner;
            }

            /// <summary>
            /// Update the opacity values according to the fading criteria.
            /// </summary>
            /// <param name="deltaTime">Delta time.</param>
            /// <returns>True if the opacty has been changed in some way.</returns>
            public bool Update(float deltaTime)
            {
                // A dying layer targets 0 whatever its desired opacity is.
                float newOpacity = isDying ? 0f : userLayerInfo.desiredOpacity;
                if (currentOpacity != newOpacity)
                {
                    float fadeTime = isDying ? dyingFadeTime : userLayerInfo.desiredOpacityBlendTime;
                    if(fadeTime > 0f)
                    {
                        // Each frame moves the opacity by deltaTime/fadeTime toward the target,
                        // so a full fade takes fadeTime and ends exactly on the target. The
                        // decremented fadeTime is a local and is not kept.
                        currentOpacity = Mathf.MoveTowards(currentOpacity, newOpacity, deltaTime / fadeTime);
                        fadeTime = Mathf.Max(0, fadeTime - deltaTime);
                    }
                    else
                    {
                        // A fade time of zero or less jumps straight to the target.
                        currentOpacity = newOpacity;
                    }
                    // Returns true on every frame the opacity moves, including the frame it lands.
                    return true;
                }
                return false;
            }

            public Texture2D GetAssociatedGradientMap()
            {
                Texture2D gradientMap;
                // Uses the cached texture when one is set; otherwise it searches baseGradientMaps
                // by name on each call.
                if (cachedGradientMap != null)
                {
                    gradientMap = cachedGradientMap;
                }
                else
                {
                    gradientMap = owner.FindBaseGradientMapWithName(userLayerInfo.gradientMapName);
                }
                return gradientMap;
            }

        }

        #endregion

        #region Serialized Types

        /// <summary>
        /// Serializable so Unity can show and store the baseGradientMaps array in the inspector.
        /// </summary>
        [Serializable]
        public struct GradientMapEntry
        {
            public string name;
            public Texture2D gradientMap;


        }

        #endregion

        #region Public Types

        public struct Range
        {
            public Vector2 texCoordMin;
            public Vector2 texCoordMax;
        }

        /// <summary>
        /// Member order sets the column: Sky 0, Land 1, Sea 2, Landmark 3. Reordering or adding
        /// members moves every column.
        /// </summary>
        public enum UsageType
        {
            Sky,
            Land,
            Sea,
            Landmark,
        }

        #endregion
    }
}
