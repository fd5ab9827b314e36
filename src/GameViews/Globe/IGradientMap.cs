/*
 * Gradient textures layered by usage name: add a layer, remove one by usage with a fade time, and
 * read the current gradient.
 */
namespace GameViews.Globe
{
    using U3D.Threading.Tasks;
    using UnityEngine;

    public interface IGradientMap {
		GradientLayerInfo GetLayerInfoForUsage(string layerUsageName);
		string GradientNameForUsage(string layerUsageName);
        bool AddLayer(GradientLayerInfo layerInfo);
        bool RemoveLayerWithUsage(string layerUsageName, float fadeTime);
		Texture currentGradient { get; }
	}
}
