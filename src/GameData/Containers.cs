/*
 * Declares serializable, closed-type subclasses of IUnifiedContainer for IMoney and IMutableMoney,
 * adding no members of their own.
 */
using System;
using UnityEngine;
using Game.Player;

namespace GameData {
    [Serializable]
    public class IMoneyContainer : IUnifiedContainer<IMoney> {
    }
    [Serializable]
    public class IMutableMoneyContainer : IUnifiedContainer<IMutableMoney> {
    }
}
