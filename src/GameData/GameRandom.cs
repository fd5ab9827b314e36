/*
 * Produces repeatable pseudo-random values keyed on strings, shifted by a per-playthrough seed
 * taken from a list of chapter titles. Awake loads the titles and restores the stored seed index,
 * and StartNewSeed advances it, wrapping at the smaller of the title count and eight. Each tweak
 * method hashes its input with Hasher, adds the cached hash of the current seed title and a fixed
 * offset, then keeps the fractional part, so one string gives one result per seed.
 * PickViableElementFromArray instead draws from Utils.Random, so its picks are not tied to the
 * seed.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Maths = Utils.Maths;
using UserData = Utils.UserData;
using JSON = Utils.JSON;

namespace GameData {
    public class GameRandom : MonoBehaviour, IGameRandom {
        private const string gameSeedNumUserDataLocation = "Game/Random/gameSeedNum";
        private const int kMaximumNumberOfSeeds = 8;
        private const float kJonsMagicNumber = 0.479f;

        private int _gameSeedNum;
        private List<string> _seedTitlesList;
        /// <summary>
        /// Hash of the current seed title, filled lazily by tweakSeed; 0 means not yet computed, so
        /// every seed change resets it to 0.
        /// </summary>
        private float _tweakSeed;
        private int _seedIndex;
        /// <summary>
        /// -1 disables the override; any value of 0 or above forces seedIndex to that value.
        /// </summary>
        private int _debugFixedSeedIndex = -1;

        public GameRandom() {
        }

        public int maximumNumberOfSeeds => kMaximumNumberOfSeeds;

        public int debugFixedSeedIndex {
            get => _debugFixedSeedIndex;
            // Every negative value becomes -1, so the override check in seedIndex only needs ">=
            // 0".
            set => _debugFixedSeedIndex = value >= 0 ? value : -1;
        }

        public int seedIndex {
            get => _seedIndex;
            set {
                // The debug override wins over the assigned value: with debugFixedSeedIndex 3,
                // assigning 5 still stores 3.
                var actualValue = debugFixedSeedIndex >= 0 ? debugFixedSeedIndex : value;
                var hasChanged = _seedIndex != actualValue;
                _seedIndex = actualValue;
                // Persisting, clearing the cached hash and raising the event happen only on a real
                // change; assigning the current value does nothing more.
                if (!hasChanged) return;
                UserData.WriteInt(gameSeedNumUserDataLocation, _seedIndex);
                _tweakSeed = 0f; // Clear out cached tweakSeed value.
                DynamicEvent.Raise("GameRandomSeedIndexChanged");
            }
        }

        public void StartNewSeed() {
            _gameSeedNum = UserData.ReadInt(gameSeedNumUserDataLocation, 0);
            var number = _gameSeedNum + 1;
            // Wraps within the usable seed count: with 8 or more titles a stored 7 becomes 0, and
            // with 5 titles a stored 4 becomes 0. At least one title is needed, since the modulo
            // divides by the count.
            number %= numberOfSeeds;
            _gameSeedNum = number;
            UserData.WriteInt(gameSeedNumUserDataLocation, _gameSeedNum);

            seedIndex = _gameSeedNum;
            _tweakSeed = 0f; // Clear out cached tweakSeed value.
        }

        public static float Hasher(string str) {
            var numberOfCharacters = str.Length;
            var characters = str.ToCharArray();

            var value = 0;
            var position = 1;
            var tri = 1;
            // position cycles 1, 13, 169 and back to 1, because 2197 exceeds 1000; each
            // character's code is weighted by it and by tri before the sum is reduced modulo
            // 1000000.
            for (var i = 0; i < numberOfCharacters; i++) {
                value = (value + characters[i] * position * tri) % 1000000;
                position *= 13;
                if (position > 1000) position = 1;
                tri *= 3;
                if (position > 1000) tri = 1;
            }

            // Maps the integer onto 0..1 through the sine of its square root; an empty string
            // leaves value at 0 and returns 0.5.
            return (Mathf.Sin(Mathf.Sqrt(Mathf.Abs((float) value))) + 1) / 2;
        }

        public float tweakSeed {
            get {
                // A seed whose hash is exactly 0 looks like an empty cache and is recomputed on
                // every read.
                if (_tweakSeed == 0f) _tweakSeed = TweakSeedForIndex(seedIndex);
                return _tweakSeed;
            }
        }

        public string currentSeedString => SeedStringForIndex(seedIndex);

        private int numberOfSeeds => Mathf.Min(seedTitlesList.Count, kMaximumNumberOfSeeds);

        private float TweakSeedForIndex(int idx) {
            var seedString = SeedStringForIndex(idx);
            var tweakSeed = Hasher(seedString);
            return tweakSeed;
        }

        private IList<string> seedTitlesList => _seedTitlesList.AsReadOnly();

        private string SeedStringForIndex(int idx) {
            // Indexes wrap, so a debug override larger than the title list still yields a title.
            var actualIndex = idx % seedTitlesList.Count;
            return seedTitlesList[actualIndex];
        }

        public float TweakValueForString(string sourceString) {
            var tweakedValue = Hasher(sourceString);
            // Keeps the fractional part of the sum: a hash of 0.8 plus a seed of 0.3 plus 0.479
            // gives 1.579, so the result is 0.579.
            var preSeededValue = (tweakedValue + tweakSeed + kJonsMagicNumber) % 1f;
            return preSeededValue;
        }

        public int TweakIndexForArrayWithSeedString(int numElementsInArray, string seedString) {
            var value = TweakValueForString(seedString);
            // Scales the 0..1 value across the element count and floors it; the Min keeps a result
            // equal to the count inside the array. With zero elements this gives -1, so
            // TweakElementFromArrayWithSeedString returns default before calling it.
            var targetIndex = (int) Mathf.Floor(Maths.Lerp(0, numElementsInArray, value));
            targetIndex = Mathf.Min(targetIndex, numElementsInArray - 1);
            return targetIndex;
        }

        public T TweakElementFromArrayWithSeedString<T>(IList<T> array, string seedString) {
            if (array.Count <= 0) return default(T);
            var targetIndex = TweakIndexForArrayWithSeedString(array.Count, seedString);
            return array[targetIndex];
        }

        public IList<T> CreateBooleanCombinationFromArrayWithSeed<T>(IList<T> sourceArray, int numElementsToChoose,
            string seedString) {
            // Asking for as many elements as exist, or more, returns the source list itself.
            if (sourceArray.Count <= numElementsToChoose) return sourceArray;

            if (numElementsToChoose <= 0) return null;

            var results = new List<T> {Capacity = numElementsToChoose};

            var numElementsInSourceArray = sourceArray.Count;
            var combinationNumber =
                (int) (TweakValueForString(seedString) *
                       Maths.Combinations(numElementsInSourceArray + 1, numElementsToChoose));
            var numRemainingElementsToBeChosen = numElementsToChoose;

            // Walks from the last element down; an element is taken when the remaining picks must
            // use every index left, or when the number is at least Combinations(idx, remaining),
            // which is then subtracted. Results come out in descending source order.
            for (var idx = numElementsInSourceArray; idx >= 1; idx--) {
                var numberOfCombinations = Maths.Combinations(idx, numRemainingElementsToBeChosen);

                if (numRemainingElementsToBeChosen >= idx || numberOfCombinations <= combinationNumber) {
                    results.Add(sourceArray[idx - 1]);
                    combinationNumber -= numberOfCombinations;
                    numRemainingElementsToBeChosen -= 1;
                }
            }

            return results;
        }

        public T PickViableElementFromArray<T>(ICollection<T> inputElements, float expectedNumberOfRejections) {
            return PickViableElementFromArray(inputElements, element => true, expectedNumberOfRejections);
        }

        public T PickViableElementFromArray<T>(ICollection<T> inputElements, Func<T, bool> includeRule,
            float expectedNumberOfRejections) {
            // Rejected elements map to default(T), which the core overload skips when that default
            // is null.
            return PickViableElementFromArray(inputElements,
                element => includeRule(element) ? element : default(T),
                expectedNumberOfRejections);
        }

        public U PickViableElementFromArray<T, U>(ICollection<T> inputElements, Func<T, U> rule,
            float expectedNumberOfRejections) {
            var rejectionTotalExpected = expectedNumberOfRejections;
            var pooledResult = default(U);
            var totalProbability = 0.0f;
            var outcomeValue = Utils.Random.RandomFloat();
            if (inputElements.Count > 0) {
                var outcomeIndex = 0;
                foreach (var element in inputElements) {
                    var result = rule(element);
                    // Skipped results do not advance outcomeIndex, so weights follow the position
                    // among viable elements only.
                    if (result == null) continue;

                    pooledResult = result;
                    // The weight for each viable position uses expectedNumberOfRejections as the
                    // mean; if the first weight is 0.37 and the draw is 0.5, the loop goes on to
                    // the next viable element. If the total never passes the draw, the last viable
                    // element is returned; with none, default(U).
                    totalProbability += Maths.PoissonProbabilityForOutcome(outcomeIndex, rejectionTotalExpected);

                    if (outcomeValue < totalProbability) break;

                    outcomeIndex++;
                }
            }

            return pooledResult;
        }


        #region Unity Events

        private void Awake() {
            // Titles must be loaded first, because the seed and tweak members index into the list.
            _seedTitlesList = ReadChapterTitles();
            _gameSeedNum = UserData.ReadInt(gameSeedNumUserDataLocation, 0);
            seedIndex = _gameSeedNum;
        }

        private List<string> ReadChapterTitles() {
            // Expects a "chaptertitles" text asset holding a JSON object with a "titles" string
            // array.
            var fileData = Resources.Load<TextAsset>("chaptertitles");
            var data = JSON.Deserialise(fileData.text);
            var titles = data.ChildAsObject<List<string>>("titles");
            return titles;
        }

        #endregion
    }
}
