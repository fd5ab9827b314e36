/*
 * Declares a serializable container type that holds IMarkets values through the generic
 * IUnifiedContainer base.
 */
using GameData.Journeys;
using GameResources.Items;
using GameResources.MapData;
using UnityEngine;
using System;

namespace GameData
{
    [Serializable]
    public class IMarketsContainer : IUnifiedContainer<IMarkets> { }
}
