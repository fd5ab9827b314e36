/*
 * Holds a market's name and description. UseDefaults sets them to "Market" and an empty string,
 * and CityInfo calls it before applying any JSON values.
 */
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using GameData;

namespace GameResources.MapData {
    public struct MarketData {
        public string marketName;
        public string description;

        public const string defaultMarketName = "Market";
        public const string defaultMarketDescription = "";

        public void UseDefaults() {
            marketName = defaultMarketName;
            description = string.Empty;
        }

    }
}
