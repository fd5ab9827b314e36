/*
 * Builds the player-facing English text for the game: numbers and day counts in words, clock
 * times, prices, joined lists, and the advice lines about luggage, selling items, negotiating
 * departures and the rigours of a journey. The nested static classes do the low-level formatting,
 * and the outer methods build sentences from them, reading live state from Game.Static.player and
 * data from GameData.Static and GameResources.Static. Many phrases come from PickFromList, which
 * scales a value against a maximum onto an ordered word list, so the order of those lists sets how
 * strong each word is. Other phrases come from GetRandomItem, so repeated calls can return
 * different text. Several results carry inline rich-text markup that the display side has to
 * interpret.
 */
using Game;
using GameData;
using Weekday = GameData.Constants.Weekday;
using GameData.Journeys;
using GameResources.Items;
using GameResources.MapData;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Time = Utils.Time;

public static class TextGen
{

    #region General

    /// <summary>
    /// Upper bound for the daily health modifier when RigoursBodyTextFor scales it onto the
    /// adjective lists; any modifier of 3000 or more in either direction gets the strongest word.
    /// </summary>
    private const int kMaxHealthModifier = 3000;

    /// <summary>
    /// A bribe of this price or more gets the last, steepest entry of kCommentOnPriceOptions; a
    /// bribe of zero gets the first.
    /// </summary>
    static readonly MoneyValue kMaxPriceOfBribe = MoneyValue.ForPounds(1000);

    /// <summary>
    /// Ordered from the weakest promise of profit to the strongest, because FoggSalesAdviceForItems
    /// indexes it by price for a single item, and also takes a random entry from it for several
    /// items.
    /// </summary>
    static readonly IList<string> willSellWellTextOptions = new List<string>() { "could be sold", "will fetch a few pounds", "would trade well", "would sell efficiently", "could be sold handsomely", "should be quite valuable", "could earn us well" }.AsReadOnly();
    /// <summary>
    /// Indexed by how many items are worth selling, so the order runs from fewest to most.
    /// </summary>
    static readonly IList<string> aFewOfTextOptions = new List<string>() { "Some", "Several", "Many" }.AsReadOnly();

    /// <summary>
    /// Ordered from cheapest to steepest, since SpeechDescribingBribeChoice picks by price.
    /// </summary>
    static readonly IList<string> kCommentOnPriceOptions = Utils.List.Create(new string[] { "Most generous!", "A little encouragement is required.", "Looks like we can grease the wheels.", "It seems they're pretty demanding.", "Thoroughly ungentlemanly behaviour!", "The price is rather steep." });

    /// <summary>
    /// kSeems and kJourney are only drawn at random, so their order does not matter.
    /// </summary>
    static readonly IList<string> kSeems = new List<string>() { "seems", "will be", "promises to be", "looks like" }.AsReadOnly();
    static readonly IList<string> kJourney = new List<string>() { "journey", "experience", "option", "route" }.AsReadOnly();

    /// <summary>
    /// Ordered from least to most beneficial; a health modifier of 0 picks "bearable" and 3000 or
    /// more picks "truly luxurious".
    /// </summary>
    static readonly IList<string> kPositiveAdjectives = new List<string>() { "bearable", "pleasant", "most pleasant", "restorative", "enjoyable", "highly enjoyable", "truly luxurious" }.AsReadOnly();

    /// <summary>
    /// Ordered from mildest to harshest and indexed by the size of a negative health modifier.
    /// </summary>
    static readonly IList<string> kNegativeAdjective = new List<string>() { "dull", "bothersome", "wearisome", "tiring", "somewhat gruelling", "exhausting", "hard", "tough and punishing", "desperate" }.AsReadOnly();

    static readonly IList<string> kHelpWithThat = new List<string>() { "help", "make things easier", "soften things a little", "see us to rights", "be of some assistance", "make my master more comfortable" }.AsReadOnly();

    #endregion

    #region Numbers
    public static class Numbers
    {
        /// <summary>
        /// Spells a count in English words, with zero as "no" so it reads naturally in phrases like
        /// "space for no suitcases".
        /// </summary>
        public static string WordFromValue(int value)
        {
            if (value == 0)
            {
                return "no";
            }

            // At 100 and above only the last three digits are kept; for example 1250 becomes 250,
            // giving "two" + " hundred" + " and fifty". Each part goes back through this method
            // for values below 100.
            if (value >= 100)
            {
                value %= 1000;
                string word = WordFromValue(value / 100) + " hundred";
                // Exact hundreds such as 300 give "three hundred" with no "and".
                if (value % 100 != 0)
                {
                    word += " and " + WordFromValue(value % 100);
                }

                return word;
            }

            // Looked up only for 20 and above; 47 gives index 4 - 2 = 2, which is "forty".
            string tenWord = value >= 20 ? kTens[value / 10 - 2] : null;
            string digitWord = kDigits[value % 10];
            string result;

            if (value < 10)
            {
                result = digitWord;
            }
            else if (value >= 10 && value <= 19)
            {
                result = kTeens[value - 10];
            }
            else
            {
                if (value % 10 == 0)
                {
                    result = tenWord;
                }
                else
                {
                    string joiner = "-";
                    // 47 joins as "forty-seven"; round tens such as 40 return the tens word alone.
                    result = tenWord + joiner + digitWord;
                }
            }

            return result;
        }

        private static readonly string[] kDigits = new string[] { "zero", "one", "two", "three", "four", "five", "six", "seven", "eight", "nine" };
        private static readonly string[] kTeens = new string[] { "ten", "eleven", "twelve", "thirteen", "fourteen", "fifteen", "sixteen", "seventeen", "eighteen", "nineteen" };
        private static readonly string[] kTens = new string[] { "twenty", "thirty", "forty", "fifty", "sixty", "seventy", "eighty", "ninety" };
    }
    #endregion

    #region Lists

    public static class Lists
    {
        /// <summary>
        /// i counts the elements still to come, so the terminating delimiter goes before the last
        /// element. For example, [a, b, c] gives "a, b and c". A single element has no delimiter,
        /// and an empty list gives an empty string.
        /// </summary>
        public static string ListStringsFrom(IList<string> strings, string elementFormatString, string terminatingDelimiter, Capitalise makeCapital = Capitalise.No)
        {
            StringBuilder sb = new StringBuilder();
            int count = strings.Count;

            for (int i = count - 1; i >= 0; i--)
            {
                // Maps the countdown back to a forward index, so the elements are appended in
                // their original order.
                string displayName = strings[count - 1 - i];

                sb.AppendFormat(elementFormatString, displayName);

                if (i == 1)
                {
                    sb.Append(terminatingDelimiter);
                }
                else if (i > 1)
                {
                    sb.Append(", ");
                }
            }

            var final = sb.ToString();

            // Yes upper-cases every character of the joined text, not only the first letter.
            if (makeCapital == Capitalise.Yes)
            {
                final = final.ToUpper();
            }
            return final;
        }

        /// <summary>
        /// Scales value / maxValue, clamped to 0..1, onto the list and rounds up. With 7 words,
        /// value 150 and maxValue 300 give 0.5 × 6 = 3, the fourth word. Because of the ceiling,
        /// any positive value selects at least index 1, so only values of zero or less get the
        /// first word.
        /// </summary>
        public static string PickFromList(string[] wordList, float value, float maxValue)
        {
            int idx = (int)UnityEngine.Mathf.CeilToInt(UnityEngine.Mathf.Clamp(value / maxValue, 0.0f, 1.0f) * (wordList.Length - 1));
            var selection = wordList[idx];

            return selection;
        }

        /// <summary>
        /// The other three overloads turn their list into an array and forward to the float version
        /// above, so every overload picks in the same way.
        /// </summary>
        public static string PickFromList(string[] wordList, int value, float maxValue)
        {
            return PickFromList(wordList.ToArray(), (float)(value), maxValue);
        }

        public static string PickFromList(IList<string> wordList, float value, float maxValue)
        {
            return PickFromList(wordList.ToArray(), value, maxValue);
        }

        public static string PickFromList(IList<string> wordList, int value, float maxValue)
        {
            return PickFromList(wordList.ToArray(), (float)(value), maxValue);
        }

        /// <summary>
        /// The foreach casts each element to Item, so every entry in itemList must be an Item
        /// instance; their display names are then joined by ListStringsFrom.
        /// </summary>
        public static string ListItemsFrom(IList<IItem> itemList, string formatString, string delimiter, Capitalise capitalise)
        {
            IList<string> elementList = new List<string>();
            foreach (Item item in itemList)
            {
                elementList.Add(item.displayName);
            }

            return ListStringsFrom(elementList, formatString, delimiter, capitalise);
        }

        /// <summary>
        /// Each condition key is replaced by its journey type's adjective from the map data before
        /// joining, so the output describes conditions rather than raw keys.
        /// </summary>
        public static string ListConditionsFrom(IList<string> conditionsList, string formatString, string delimiter, Capitalise capitalise)
        {
            IMapData md = GameResources.Static.mapData;
            IList<string> elementList = new List<string>();

            foreach (string condition in conditionsList)
            {
                var info = md.JourneyTypeForCondition(condition);
                elementList.Add(info.journeyAdjective);
            }

            return ListStringsFrom(elementList, formatString, delimiter, capitalise);
        }
    }

    #endregion

    #region Calendar

    public static class Calendar
    {
        /// <summary>
        /// Index 0 is Sunday; WeekDay and ArrivalDay both index into this array by day number
        /// modulo 7.
        /// </summary>
        private static readonly string[] kDaysOfWeek = new string[] { "Sunday", "Monday", "Tuesday", "Wednesday", "Thursday", "Friday", "Saturday" };
        /// <summary>
        /// Indexed by the number itself, so index 0 reads "no" and the last entry, index 23, reads
        /// "twenty-three".
        /// </summary>
        private static readonly string[] kNumbers = new string[] { "no", "one", "two", "three", "four", "five", "six", "seven", "eight", "nine", "ten", "eleven", "twelve", "thirteen", "fourteen", "fifteen", "sixteen", "seventeen", "eighteen", "nineteen", "twenty", "twenty-one", "twenty-two", "twenty-three" };

        /// <summary>
        /// The highest count that has a word form here, which is 23.
        /// </summary>
        private static int kNumberOfNumbers { get { return kNumbers.Length - 1; } }

        public static string WeekDay(int dayNumber)
        {
            return kDaysOfWeek[dayNumber % 7];
        }

        public static string TimeInWordsForTime(Time time)
        {
            return TimeInWordsForHours((int)time.hoursPart.hours, (int)time.minutesPart.minutes);
        }

        /// <summary>
        /// Hours and minutes are wrapped first, so 25:70 is read as 1:10. Two exact times have
        /// special wording; every other time uses a 12-hour clock. For example 13:05 gives "1:05
        /// PM", and 0:30 gives "12:30 AM" because an hour of 0 shows as 12.
        /// </summary>
        public static string TimeInWordsForHours(int hours, int minutes)
        {
            hours %= 24;
            minutes %= 60;

            if (hours == 12 && minutes == 0)
            {
                return "12 noon";
            }

            if (hours == 0 && minutes == 0)
            {
                return "Midnight";
            }

            string ampm = hours >= 12 ? "PM" : "AM";
            hours %= 12;
            if (hours == 0)
            {
                hours = 12;
            }

            return string.Format("{0:d}:{1:00} {2}", hours, minutes, ampm);
        }

        public static string DepartureTimeDescription(Time time)
        {
            return DepartureTimeDescription((int)time.hoursPart.hours);
        }

        /// <summary>
        /// Hours 0 to 11 give morning, 12 to 16 give afternoon, and 17 to 23 give evening, after
        /// wrapping at 24.
        /// </summary>
        public static string DepartureTimeDescription(int hours)
        {
            hours %= 24;

            if (hours < 12)
            {
                return "morning";

            }
            else if (hours < 17)
            {
                return "afternoon";

            }
            else
            {
                return "evening";
            }
        }

        /// <summary>
        /// On the departure day this gives a clock time, for example "at 2:00 PM" for hour 14, or
        /// "before 2:00 PM" when canBeEarlierInDay is set. One day gives "tomorrow", and larger
        /// counts give "in 5 days" or, with asWords, "in five days". The word form looks the count
        /// up in kNumbers, so it covers counts up to 23.
        /// </summary>
        public static string DescribeTimeToDeparture(int numberOfDaysUntilDeparture, int atTimeHours, bool canBeEarlierInDay, bool asWords)
        {
            if (numberOfDaysUntilDeparture == 0)
            {
                var departTiming = canBeEarlierInDay ? "before " : "at ";
                return departTiming + TimeInWordsForHours(atTimeHours, 0);
            }

            if (numberOfDaysUntilDeparture == 1)
            {
                return "tomorrow";
            }

            var days = asWords ? kNumbers[numberOfDaysUntilDeparture] : numberOfDaysUntilDeparture.ToString();
            return "in " + days + " days";
        }

        public static string NumberOfDaysInWords(int number)
        {
            if (number == 0)
            {
                return "no time";
            }

            // A one-day count picks one of two equivalent phrasings at random.
            if (number == 1)
            {
                var variants = new string[] { "a single day", "one day" };
                return variants[Utils.Random.RandomInt(variants.Length)];
            }

            // Counts from 2 to 23 are spelled out; anything larger becomes the vague "several
            // days".
            if (number <= kNumberOfNumbers)
            {
                return kNumbers[number] + " days";
            }

            return "several days";
        }

        /// <summary>
        /// Turns a day count into a rough spoken estimate. Each threshold is checked in ascending
        /// order, so each branch covers the range above the previous one; for example, 5 and 6 days
        /// both give "just under a week".
        /// </summary>
        public static string ApproximateNumberOfDaysInWords(int numberOfDays)
        {
            if (numberOfDays == 0)
            {
                return "no time";
            }

            if (numberOfDays == 1)
            {
                return "a day or so";
            }

            if (numberOfDays == 2)
            {
                return "a couple of days";
            }

            if (numberOfDays < 5)
            {
                return "three or four days";
            }

            if (numberOfDays < 7)
            {
                return "just under a week";
            }

            if (numberOfDays < 9)
            {
                return "about a week";
            }

            if (numberOfDays < 11)
            {
                return "just over a week";
            }

            if (numberOfDays < 14)
            {
                return "almost two weeks";
            }

            // From 14 days on, the count is rounded to whole weeks: 17 days is 2.43, giving "about
            // two weeks", and 18 days is 2.57, giving "about three weeks".
            int weeks = UnityEngine.Mathf.RoundToInt(numberOfDays / 7.0f);

            return "about " + Numbers.WordFromValue(weeks) + " weeks";
        }

        /// <summary>
        /// Gives the arrival day as seen from the start day. The cast relies on the integer values
        /// of Weekday following the same Sunday-first order as kDaysOfWeek.
        /// </summary>
        public static string ArrivalDay(int durationInDays, Weekday startDayOfWeek)
        {
            int endDayOfWeek = ((int)startDayOfWeek + durationInDays) % 7; // 0-6

            if (durationInDays < 14)
            {
                string day;

                if (durationInDays == 0)
                {
                    day = "today";
                }
                else if (durationInDays == 1)
                {
                    day = "tomorrow";
                }
                else
                {
                    // Trips of 2 to 6 days name the weekday directly, while trips of 7 to 13 days
                    // add "next", so a 9-day trip from Sunday (index 0) lands on index 2, "next
                    // Tuesday".
                    if (durationInDays < 7)
                    {
                        day = kDaysOfWeek[endDayOfWeek];

                    }
                    else
                    {
                        day = "next " + kDaysOfWeek[endDayOfWeek];
                    }

                }
                return "arrives " + day;
            }
            else
            {
                // Trips of two weeks or more give a plain day count such as "fourteen days",
                // without the "arrives" prefix.
                return NumberOfDaysInWords(durationInDays);
            }
        }
    }

    #endregion

    #region Wristwatch

    /// <summary>
    /// Passed to the list builders; Yes upper-cases the whole joined text.
    /// </summary>
    public enum Capitalise
    {
        No,
        Yes,
    }

    public static class Money
    {
        public static string PriceInPounds(MoneyValue money)
        {
            return PriceInPounds((int)money.pence);
        }

        /// <summary>
        /// Formats an amount stored in pence as whole pounds with thousands separators, followed by
        /// any remaining pence in grey with a "d" suffix, for example a remainder of 5 renders as
        /// "/05d". A negative amount is shown as its absolute value with "a debt of " in front, and
        /// zero gives "none".
        /// </summary>
        public static string PriceInPounds(int pence)
        {
            string price = string.Empty;

            if (pence < 0)
            {
                pence = System.Math.Abs(pence);
                price += "a debt of ";
            }

            if (pence == 0)
            {
                price = "none";

            }
            else
            {
                int kPencePerPound = MoneyValue.pencePerPound;
                int pounds = pence / kPencePerPound;
                int penceRemainder = pence % kPencePerPound;

                // Get strings
                price = price + "£" + pounds.ToString("#,##0");
                if (penceRemainder > 0)
                {
                    price = price + "<color=#808080FF>/" + penceRemainder.ToString("00") + "d</color>";
                }
            }

            return price;
        }
    }

    #endregion

    /// <summary>
    /// Describes which part of a set the player holds. If every item is held, the set's own
    /// description is used; if more than one item is held, the description gets a "partial" prefix.
    /// If only one item, or none, is held, the held items are named "from our" set, which with
    /// nothing held leaves the name list empty.
    /// </summary>
    private static string UsingItemsList(IItemSet itemSet, Capitalise capitalise)
    {
        string itemDescription = string.Empty;

        IList<IItem> itemsToUse = new List<IItem>(Game.Static.player.HeldItemsInItemSet(itemSet));

        if (itemsToUse.Count == itemSet.items.Count)
        {
            //  ALL of the items
            itemDescription = itemSet.descriptionOfSet;

        }
        else if (itemsToUse.Count > 1)
        {
            // PARTIAL list
            itemDescription = string.Format("partial {0}", itemSet.descriptionOfSet);

        }
        else
        {
            // Minimal list
            itemDescription = string.Format("{0} from our {1} set", TextGen.Lists.ListItemsFrom(itemsToUse, "{0}", " and ", Capitalise.No), itemSet.displayName);
        }

        return itemDescription;
    }

    #region *Luggage*
    public static class Luggage
    {
        /// <summary>
        /// Builds one sentence about the luggage space. For example, 4 slots with 1 suitcase leaves
        /// 3 spare, and 3/4 × 4 = 3 picks " - more than enough"; exactly 4 suitcases leaves 0 spare
        /// and picks ", which will suffice". More suitcases than slots names the number held, and 0
        /// slots reads "space for no suitcases".
        /// </summary>
        public static string LuggageBodyTextFor(IJourneyInfo journey, int numberOfSuitcases, int availableSlots)
        {
            string space;
            if (numberOfSuitcases == 0)
            {
                space = ", but we have none";

            }
            else if (numberOfSuitcases <= availableSlots)
            {
                var variations = new List<string>()
                {
                    ", which will suffice",
                    ", which is enough",
                    ", which is ample",
                    " - more than enough",
                    " - far more than we need"
                };

                space = TextGen.Lists.PickFromList(variations, availableSlots - numberOfSuitcases, availableSlots);

            }
            else
            {
                space = string.Format(", but we have <n>{0}</n>", Numbers.WordFromValue(numberOfSuitcases));
            }

            return string.Format("The {0} has space for <b>{1} suitcase{2}</b>{3}.", journey.SubstituteWord("luggage rack"), Numbers.WordFromValue(availableSlots), availableSlots == 1 ? string.Empty : "s", space);
        }

        /// <summary>
        /// Button text for buying more room; the journey replaces the generic phrase with its own
        /// wording.
        /// </summary>
        public static string LuggageExtraCapacityFor(IJourneyInfo journey)
        {
            return "Hire " + journey.SubstituteWord("extra space");
        }
    }
    #endregion

    #region *Fogg*

    /// <summary>
    /// Returns null when there is nothing worth selling, so callers must check before showing it.
    /// </summary>
    public static string FoggSalesAdviceForItems(ICollection<IItem> itemsWorthSelling)
    {
        if (itemsWorthSelling.Count == 0)
        {
            return null;
        }

        if (itemsWorthSelling.Count == 1)
        {
            var item = itemsWorthSelling.ToList()[0];
            var gameData = GameData.Static.gameData;
            var player = Game.Static.player;
            // The sale price in the player's current city is scaled against 300 pounds, so an item
            // worth that much or more gets the strongest phrase, "could earn us well".
            var pricePounds = gameData.markets.SalePriceOfItemInCity(item, player.currentCity);

            const long kLowExpectationPerPound = 300;
            var pricePerPound = MoneyValue.ForPounds(kLowExpectationPerPound);

            string sellingPhrase = TextGen.Lists.PickFromList(willSellWellTextOptions.ToArray(), (int)pricePounds.pence, (int)pricePerPound.pence);

            return string.Format("The {0} {1} here.", item.displayName, sellingPhrase);

        }

        // Several items are scaled by count minus two over 4: 2 items give "Some", 3 or 4 give
        // "Several", and 5 or more give "Many". The selling phrase is then picked at random rather
        // than by price.
        var itemString = TextGen.Lists.PickFromList(aFewOfTextOptions.ToArray(), itemsWorthSelling.Count - 2, 4);
        return string.Format("{0} of our possessions {1} here.", itemString, willSellWellTextOptions.GetRandomItem());
    }

    /// <summary>
    /// Builds the tooltip line for an item according to its type; item types without a case here
    /// get an empty string.
    /// </summary>
    public static string DetailTextForItem(IItem item)
    {
        var markets = GameData.Static.markets;
        var debugPlayer = Game.Static.player;
        var cityInfo = debugPlayer != null ? debugPlayer.currentCity : null;

        string priceAmount = string.Empty;

        switch (item.type)
        {
            case ItemType.Precious:
            case ItemType.Story:
                // Precious and Story items quote their best market. When there is no such market
                // the price stays zero and the line is left empty, so the city is never read while
                // null.
                var city = markets.PremiumMarketForItemFromCity(item, null);
                var priceInPreferredMarket = MoneyValue.zero;
                if (city != null)
                {
                    priceInPreferredMarket = markets.SalePriceOfItemInCity(item, city);
                }

                if (priceInPreferredMarket > MoneyValue.zero)
                {
                    // If the player is already in that best market, the line says "here" instead
                    // of naming the city.
                    if (cityInfo != null && cityInfo == city)
                    {
                        priceAmount = string.Format("Worth {0} here", TextGen.Money.PriceInPounds(priceInPreferredMarket));
                    }
                    else
                    {
                        priceAmount = string.Format("Worth {0} in {1}", TextGen.Money.PriceInPounds(priceInPreferredMarket), city.displayName);
                    }

                }
                else
                {
                    priceAmount = string.Empty;
                }
                break;

            case ItemType.Trading:
                // Trading items scan the visible cities in eastward order from the player's next
                // scheduled stop. At most the first 15 are checked, collection stops at 8, and
                // only cities paying more than 100 pounds are kept.
                var startCity = Game.Static.player.nextScheduledCity;
                var cities = MapUtils.OrderedCitiesFromListEastOfStartCity(GameData.Static.gameData.cities.visibleCities, startCity);

                var fourCities = new List<ICityInfo>();
                for (int i = 0; i < 15; i++)
                {
                    if (i >= cities.Count || fourCities.Count >= 8)
                    {
                        break;
                    }

                    if (markets.SalePriceOfItemInCity(item, cities[i]) > MoneyValue.ForPence(100 * MoneyValue.pencePerPound))
                    {
                        fourCities.Add(cities[i]);
                    }
                }

                // We're going to iterate through the cities and if the item is worth anything, we'll add it to
                // the tooltip with its relevant price
                if (fourCities.Count > 0)
                {
                    // Sort cities by the desirability of the itemType
                    fourCities.Sort((ICityInfo lhs, ICityInfo rhs) =>
                    {
                        // The comparison puts rhs before lhs, so the cities are sorted from
                        // highest to lowest sale price and the first three names are the best
                        // markets.
                        return markets.SalePriceOfItemInCity(item, rhs).pence.CompareTo(markets.SalePriceOfItemInCity(item, lhs).pence);
                    });

                    // Limit the amount of cities we display at this point to three
                    var finalListOfSellingCities = new List<string>();
                    for (int i = 0; i < 3 && i < fourCities.Count; i++)
                    {
                        finalListOfSellingCities.Add(fourCities[i].displayName);
                    }

                    // Now create the list we're going to append to the tooltip
                    string suffix = string.Empty;
                    // The current city is mentioned as " here and" only when it also pays over the
                    // threshold and is not London; it may also appear in the list of names.
                    if (cityInfo != null && markets.SalePriceOfItemInCity(item, cityInfo) > MoneyValue.ForPence(100 * MoneyValue.pencePerPound))
                    {
                        if (cityInfo.isLondon == false)
                        {
                            suffix = " here and";
                        }
                    }

                    priceAmount = string.Format("Valuable{0} in {1}.", suffix, TextGen.Lists.ListStringsFrom(finalListOfSellingCities, "{0}", " and ", Capitalise.No));
                }
                else
                {
                    priceAmount = "Will sell for high prices in some markets.";
                }
                break;

            case ItemType.Attire:
                string ownerInfo = string.Empty;

                if (item.set == null)
                {
                    priceAmount = "This item has a null item set!";

                }
                else
                {
                    // With no items of the set held, no ownership note is added; a full set reads
                    // "(complete)", and otherwise the count reads, for example, "(2/5 owned)".
                    int ownedInSet = Game.Static.player.HeldItemsInItemSet(item.set).Count;

                    if (ownedInSet > 0)
                    {
                        int setCount = item.set.items.Count;
                        if (ownedInSet == setCount)
                        {
                            ownerInfo = " (complete)";
                        }
                        else
                        {
                            ownerInfo = string.Format(" ({0:d}/{1:d} owned)", ownedInSet, setCount);
                        }
                    }

                    priceAmount = string.Format("Part of the {0} set{1}.", item.set.displayName, ownerInfo);

                }
                break;

            case ItemType.Social:
                priceAmount = string.Format("Of interest to {0} types.", TextGen.Lists.ListStringsFrom(item.npcTypes, "{0}", " and ", Capitalise.No));
                break;

            case ItemType.Timetable:
                string isOrWillBeVisible;
                // The tense depends on whether the player is carrying the timetable now.
                bool isCarrying = Game.Static.player.CarriedQuantityOfItem(item) > 0;
                if (isCarrying)
                {
                    isOrWillBeVisible = "are now";

                }
                else
                {
                    isOrWillBeVisible = "will be";

                }
                priceAmount = string.Format("Routes for {0} {1} visible on the globe.", item.timetableRegionText, isOrWillBeVisible);
                break;
        }

        return priceAmount;
    }

    public static string NegotiateSuggestion()
    {
        var sureList = new List<string>() { "am quite sure", "think", "suspect", "expect", "should think", "rather think" };
        var departList = new List<string>() { "discussed", "adjusted", "altered" };

        var suggestion = string.Format("I {0} this departure could be <t>{1}...</t>", sureList.GetRandomItem(), departList.GetRandomItem());
        return suggestion;
    }

    /// <summary>
    /// A free bribe for the journey gives a fixed reassurance. Otherwise the best bribing set is
    /// described, with its strength picked from the available power as a fraction of 1.0, so 0.5
    /// gives 0.5 × 4 = 2, "change their minds". With no suitable set the result is an empty string.
    /// </summary>
    public static string NegotiateItemAidTextForJourneyOnDay(IJourneyInfo journey, int weekDayNumber)
    {
        string itemDescription = string.Empty;

        if (Game.Static.player.CheckFreeBribesFor(journey))
        {
            itemDescription = "We should have no trouble with them.";

        }
        else
        {
            var powerList = new List<string>() { "lend us weight", "move things along", "change their minds", "spur them on", "yield results" };

            var bestItemSetForNegotiatingJourney = GameData.Static.journeyData.BestItemSetForBribingOf(journey);

            if (bestItemSetForNegotiatingJourney != null)
            {
                itemDescription = string.Format("The {0} should {1} <t>…</t>", UsingItemsList(bestItemSetForNegotiatingJourney, Capitalise.Yes), Lists.PickFromList(powerList, GameData.Static.items.AvailablePowerOfItemSet(bestItemSetForNegotiatingJourney), 1.0f));
            }
        }

        return itemDescription;
    }

    /// <summary>
    /// Price in pounds is scaled against 1000 over six comments: 500 pounds gives 0.5 × 5 = 2.5,
    /// rounded up to 3, "It seems they're pretty demanding."
    /// </summary>
    public static string SpeechDescribingBribeChoice(MoneyValue price)
    {
        return Lists.PickFromList(kCommentOnPriceOptions, (int)price.pounds, kMaxPriceOfBribe.poundsFloat);
    }

    #region Use information for items target set completion

    /// <summary>
    /// Builds a line in the form "label: verdict" plus an optional clause about items that help.
    /// The label lists only the negative health conditions of the journey, or falls back to a bold
    /// "Travel".
    /// </summary>
    public static string RigoursBodyTextFor(IJourneyInfo journey, bool healthTooLow)
    {
        var journeyData = GameData.Static.journeyData;
        var conditions = journeyData.HealthAffectingConditionsOfJourney(journey, HealthConditionType.OnlyNegative);
        var conditionInfo = conditions.Select(typeInfo => typeInfo.condition).ToList();

        string description;
        if (conditionInfo.Count > 0)
        {
            description = TextGen.Lists.ListConditionsFrom(conditionInfo, "<n>{0}</n>", " and ", Capitalise.No);
        }
        else
        {
            description = "<b>Travel</b>";
        }
        string conditionDescription = string.Empty;
        string helpListDescription = string.Empty;

        var bestItemsForItem = journeyData.BestItemSetForRigoursOf(journey);
        var modifierForJourney = journeyData.HealthEffectPerDayOfJourney(journey);

        // Being too unhealthy takes priority over the journey's modifier, so the other two
        // branches run only when the master can survive the trip.
        if (healthTooLow)
        {
            // Not Healthy enough to survive the journey
            conditionDescription = "This journey would be too much for my master";

            if (bestItemsForItem != null)
            {
                helpListDescription = string.Format(", even with <p>{0}</p>", UsingItemsList(bestItemsForItem, Capitalise.No));
            }

        }
        else if (modifierForJourney >= 0)
        {
            // Healthy
            conditionDescription = string.Format("This {0} a {1} {2}", kSeems.GetRandomItem(), Lists.PickFromList(kPositiveAdjectives, modifierForJourney, kMaxHealthModifier), kJourney.GetRandomItem());

            if (bestItemsForItem != null)
            {
                helpListDescription = string.Format(", especially with <p>{0}</p>", UsingItemsList(bestItemsForItem, Capitalise.No));
            }

        }
        else
        {
            // The modifier is negated so the harsh list is indexed by size: -1000 gives 1/3 × 8 =
            // 2.67, rounded up to 3, "tiring".
            conditionDescription = string.Format("This {0} a {1} {2}", kSeems.GetRandomItem(), Lists.PickFromList(kNegativeAdjective, -1 * modifierForJourney, kMaxHealthModifier), kJourney.GetRandomItem());

            if (bestItemsForItem != null)
            {
                helpListDescription = string.Format(", but the <p>{0}</p> should {1}", UsingItemsList(bestItemsForItem, Capitalise.No), kHelpWithThat.GetRandomItem());
            }
        }

        string healthDetailString = description + ": " + conditionDescription + helpListDescription;
        return healthDetailString;
    }

    /// <summary>
    /// Bribe purpose reads the set's primary bribe condition as "X journeys"; any other purpose
    /// reads its primary health condition as "against X". Both look the condition key up in the
    /// map's journey types.
    /// </summary>
    public static string UseCaseOfItemSetForPurpose(IItemSet itemSet, ItemPurpose itemPurpose)
    {
        var journeyTypes = GameResources.Static.mapData.journeyTypes;

        if (itemPurpose == ItemPurpose.Bribe)
        {
            string condition = itemSet.conditionWithPrimaryBribeEffect;
            return string.Format("{0} journeys", journeyTypes[condition].descriptiveAdjective);
        }

        string healthCondition = itemSet.conditionWithPrimaryHealthEffect;
        return string.Format("against {0}", journeyTypes[healthCondition].descriptiveNoun);
    }

    public static string FoggAdvisesCompletingOfSetByBuying(IItem item)
    {
        IList<string> seemsStrings = new List<string>() { "Looks like", "It seems", "I think" };

        string details = string.Empty;

        // Sets valid for health are always described as protection, even if they also work as
        // bribes; the bribe wording is used only otherwise. The item must belong to a set.
        if (item.set.ValidForPurpose(ItemPurpose.Health))
        {
            details = string.Format("protection {0}", UseCaseOfItemSetForPurpose(item.set, ItemPurpose.Health));
        }
        else
        {
            details = string.Format("use on {0}", UseCaseOfItemSetForPurpose(item.set, ItemPurpose.Bribe));
        }

        return string.Format("{0} we can complete our <t>{1}</t> here, for {2}.", seemsStrings.GetRandomItem(), item.set.descriptionOfSet, details);
    }

    #region Describing completed suitcases

    /// <summary>
    /// A set valid for both purposes mentions health only when its scale of effect is at least 250,
    /// so weaker dual-use sets are described by their bribe use alone.
    /// </summary>
    public static string DescribeCompletedWardrobeSet(IItemSet itemSet)
    {
        bool hasBribe = itemSet.ValidForPurpose(ItemPurpose.Bribe);
        bool hasHealth = itemSet.ValidForPurpose(ItemPurpose.Health) && (hasBribe == false || itemSet.scaleOfEffect >= 250);

        string healthString = string.Empty;
        string bribeString = string.Empty;

        if (hasHealth)
        {
            healthString = string.Format("protect {0}", UseCaseOfItemSetForPurpose(itemSet, ItemPurpose.Health));
        }

        // The connector appears only when both clauses are present, giving for example "protect
        // against X and help us negotiate times of Y journeys".
        string middleConnector = (hasBribe && hasHealth) ? " and " : string.Empty;

        if (hasBribe)
        {
            bribeString = string.Format("help us negotiate times of {0}", UseCaseOfItemSetForPurpose(itemSet, ItemPurpose.Bribe));
        }

        // A set with neither purpose still yields a sentence, with the placeholder verb "help..".
        if (!hasBribe && !hasHealth)
        {
            healthString = "help..";
        }

        return string.Format("Our completed <t>{0}</t> should {1}{2}{3}.", itemSet.descriptionOfSet, healthString, middleConnector, bribeString);
    }

    #endregion
    #endregion
    #endregion
}
