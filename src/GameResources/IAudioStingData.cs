/*
 * Gives the list of audio sting clips for a city.
 */
using System.Collections.Generic;
using UnityEngine;
using GameResources;
using GameResources.Items;
using GameResources.Conversation;
using GameResources.MapData;
using Game.Conversation;

namespace GameResources
{
	public interface IAudioStingData
    {
		IList<AudioClip> AudioStingsForCity (ICityInfo city);
	}

}
