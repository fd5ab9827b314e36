// The rules the jobs rest on in the game's data: the GameData scene loaded as the program loads it, then
// every data file read with the values in src/Resources, the loaders' defaults and errors, routes, timings,
// sailing days and the seeded randomness.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using Newtonsoft.Json.Linq;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.TestTools;
using GameData;
using GameResources.Items;
using GameResources.MapData;
using Time = Utils.Time;
using Weekday = GameData.Constants.Weekday;

/// <summary>
/// Each test first awaits GameDataLoaded, so the first test to run loads the GameData scene and
/// every later one reuses it; the static helpers below all read the loaded map through
/// GameResources.Static.
/// </summary>
public class DataRulesTests {
	static IMapData map { get { return GameResources.Static.mapData; } }
	static ICityInfo City( string key ) { return map.cities[ key ]; }
	static IJourneyInfo Journey( string key ) { return map.journeys[ key ]; }

	/// Loads the GameData scene as the game does where no splash screen ran before (GameDataLoadedCheck), unless
	/// an earlier test left it loaded.
	static IEnumerator GameDataLoaded() {
		// The null check keeps the scene from being loaded twice: a later test finds gameData
		// already set and goes straight to the assert.
		if( GameData.Static.gameData == null ) {
			// Synchronous loading is switched on before the scene is loaded, because the assert
			// below expects loading to be finished after a single frame's wait.
			GameData.Static.EnableSynchronousDataLoading();
			// Additive loading keeps whatever scene the test runner already has open.
			SceneManager.LoadScene( "GameData", LoadSceneMode.Additive );
			// SceneManager.LoadScene completes on the next frame, so one yield is needed before
			// gameData can be read.
			yield return null;
		}
		Assert.IsTrue( GameData.Static.gameData.hasFinishedLoading );
	}

	/// One of the map loader's own classes (internal to the game) built from JSON, as MapData builds it.
	static object Load( string className, params object[] args ) {
		// The class is looked up by its full name in the assembly that holds MapData; a wrong
		// className gives a null type, and CreateInstance then throws ArgumentNullException.
		var type = typeof( MapData ).Assembly.GetType( "GameResources.MapData." + className );
		try {
			// args are matched to one of the class's constructors by their count and types, in
			// order.
			return Activator.CreateInstance( type, args );
		} catch( TargetInvocationException e ) {
			// Reflection wraps anything the constructor throws in TargetInvocationException;
			// rethrowing the inner exception through ExceptionDispatchInfo keeps its own type and
			// stack trace, so Assert.Throws in ARequiredKeyMissingGivesTheLoadersError sees the
			// NullReferenceException or KeyNotFoundException itself.
			ExceptionDispatchInfo.Capture( e.InnerException ).Throw();
			// Never reached, since Throw always throws; the language still needs the catch block
			// to end in a throw or return, and it can't see that Throw never returns.
			throw;
		}
	}

	static ICityInfo LoadCity( string json ) {
		// Every test city is built under the key "Atlantis" against the loaded map, so values a
		// city takes from its key, such as its display name, come out as "Atlantis".
		return (ICityInfo)Load( "CityInfo", map, "Atlantis", JToken.Parse( json ) );
	}

	/// A London→Paris journey from its JSON; extraInfo adds keys to (or replaces keys of) its "info", lacking
	/// drops one.
	static IJourneyInfo LoadJourney( string extraInfo = "", string journeyKeys = null, string lacking = null ) {
		// The base info is a valid one-day train journey with seven departures, two luggage slots
		// and no timing values; each test changes only the keys it cares about.
		var info = JObject.Parse( "{\"name\":\"Test Line\",\"transport\":\"EuropeanTrain\",\"distance\":300,\"days\":1,\"cost\":10,\"departures\":7,\"tags\":[]," +
			"\"luggage\":{\"luggageSlots\":2,\"maxIncreases\":0,\"extraLuggage\":{\"cost\":1,\"extraCapacity\":1}}}" );
		// Merge replaces values for keys present in both objects and adds the rest, so
		// "\"days\":2" turns the one-day journey into a two-day one; the default empty string
		// merges an empty object and changes nothing.
		info.Merge( JObject.Parse( "{" + extraInfo + "}" ) );
		if( lacking != null ) {
			// Removal comes after the merge, so a key named in lacking is gone even if extraInfo
			// set it.
			info.Remove( lacking );
		}
		// journeyKeys replaces the whole outer object, so a caller that passes it must supply its
		// own from, to and playData; this is how the required-key test leaves playData out or
		// names a city that doesn't exist.
		var journey = JObject.Parse( journeyKeys ?? "{\"from\":\"London\",\"to\":\"Paris\",\"playData\":{\"player-knot\":\"a\",\"depart-knot\":\"b\"}}" );
		// info is attached last, so it overwrites any info key given in journeyKeys.
		journey[ "info" ] = info;
		// Each journey gets its own RouteGenerator with an empty set of route sections, so none of
		// the shipped route data is used.
		return (IJourneyInfo)Load( "JourneyInfo", map, "TestJourney", journey, new RouteGenerator( JToken.Parse( "{\"routeSections\":{}}" ), map.cities ) );
	}

	[UnityTest]
	public IEnumerator EveryCityLoadsWithItsValuesAndTheDefaultsOfTheKeysItLacks() {
		yield return GameDataLoaded();
		// AreEquivalent ignores order, so this pins the exact set of five cities but not the order
		// of the dictionary's keys.
		CollectionAssert.AreEquivalent( new[] { "London", "Paris", "Lisbon", "PontaDelgada", "NewYork" }, map.cities.Keys );
		var london = City( "London" );
		Assert.IsTrue( london.isLondon );
		Assert.AreEqual( new Vector2( 0.5f, 0.7862f ), london.location );
		Assert.AreEqual( "london", london.daytimeContentKnot );
		Assert.AreEqual( "Outfitters", london.market.marketName );
		Assert.IsFalse( london.hasBank );
		var paris = City( "Paris" );
		Assert.AreEqual( "paris_night", paris.overnightContentKnot );
		Assert.IsTrue( paris.hasBank );
		Assert.AreEqual( "paris_bank", paris.bankKnot );
		// A market block giving only a name keeps the default description; no block at all keeps both defaults.
		Assert.AreEqual( "Riverside Market", City( "Lisbon" ).market.marketName );
		Assert.AreEqual( "", City( "Lisbon" ).market.description );
		var pontaDelgada = City( "PontaDelgada" );
		Assert.AreEqual( "Ponta Delgada", pontaDelgada.displayName );
		Assert.AreEqual( "Market", pontaDelgada.market.marketName );
		Assert.AreEqual( "pontadelgada", pontaDelgada.allContextKnot );
		Assert.IsTrue( pontaDelgada.contextFreeStory );
		Assert.IsTrue( pontaDelgada.cantBeg );
		Assert.IsFalse( paris.cantBeg );
		var newYork = City( "NewYork" );
		Assert.AreEqual( "North America", newYork.continent );
		// West of London wraps round: 0.2944 − 0.5 + 1.
		Assert.AreEqual( 0.7944f, newYork.distanceEastOfLondon, 1e-4f );
		// Paris sits at x 0.5065, the point looked up below, only 0.0065 east of London, so New
		// York's wrapped 0.7944 places it further east.
		Assert.IsTrue( newYork.IsEastOf( paris ) );
		// The lookup is given Paris's exact stored location, so only an exact match is checked
		// here, not any tolerance.
		Assert.AreSame( paris, map.FindCityAtLocation( new Vector2( 0.5065f, 0.7714f ) ) );
	}

	[UnityTest]
	public IEnumerator ACityLackingEveryContentKnotIsFake() {
		yield return GameDataLoaded();
		// Only a location is given, the one key a city can't be built without (see the
		// NullReferenceException in ARequiredKeyMissingGivesTheLoadersError).
		var atlantis = LoadCity( "{\"location\":{\"x\":0.1,\"y\":0.2}}" );
		Assert.IsTrue( atlantis.isFakeCity );
		Assert.AreEqual( "Atlantis", atlantis.displayName );
		// A city built outside the map's own load gets index -1.
		Assert.AreEqual( -1, atlantis.index );
		Assert.AreEqual( "INCONTINENT", atlantis.continent );
		Assert.AreEqual( "generic_hotel", atlantis.genericOvernightKnot );
		Assert.AreEqual( "sleeping_rough", atlantis.sleepingRoughKnot );
		Assert.IsFalse( atlantis.hasMarket || atlantis.hasHotel || atlantis.hasBank );
		// Any one of the three content knots is enough to make a city real, so each is tried alone
		// with the value "k"; the knot name is passed as the assert message to show which one
		// failed.
		foreach( var knot in new[] { "default-knot", "explore-knot", "overnight-knot" } ) {
			Assert.IsFalse( LoadCity( "{\"location\":{\"x\":0.1,\"y\":0.2},\"" + knot + "\":\"k\"}" ).isFakeCity, knot );
		}
		// None of the shipped cities may be fake.
		Assert.IsFalse( map.cities.Values.Any( city => city.isFakeCity ) );
	}

	[UnityTest]
	public IEnumerator EveryJourneyLoadsWithItsValuesFromItsStartCity() {
		yield return GameDataLoaded();
		// Five journeys for the five cities, and London has exactly one outbound journey.
		Assert.AreEqual( 5, map.allJourneys.Count );
		var london = City( "London" );
		var paris = City( "Paris" );
		var londonParis = london.GetOutboundJourneyTo( paris );
		Assert.AreEqual( "LondonParis", londonParis.name );
		Assert.AreEqual( 1, london.outboundJourneys.Count );
		// Journeys run one way: London to Paris gives Paris no journey back to London.
		Assert.IsNull( paris.GetOutboundJourneyTo( london ) );

		var parisLisbon = Journey( "ParisLisbon" );
		Assert.AreEqual( "Southern Express", parisLisbon.routeName );
		Assert.AreEqual( MoneyValue.ForPounds( 60 ), parisLisbon.info.cost );
		Assert.AreEqual( 2, parisLisbon.info.numberOfDays );
		Assert.AreEqual( 4, parisLisbon.info.departuresPerWeek );
		CollectionAssert.AreEqual( new[] { "comfortable", "crowded" }, parisLisbon.info.tags );
		Assert.AreEqual( "continental_timetable", parisLisbon.timetableVariable );
		Assert.AreEqual( "continental_timetable", parisLisbon.listedInTimetableVariable );
		Assert.AreEqual( 3, parisLisbon.info.luggage.luggageSlots );
		Assert.AreEqual( MoneyValue.ForPounds( 10 ), parisLisbon.info.luggage.extraLuggage.cost );
		Assert.AreEqual( "paris_to_lisbon", parisLisbon.storyKnot );
		Assert.AreEqual( "paris_to_lisbon_depart", parisLisbon.departKnot );
		// Keys the journey lacks: its own key is its set, its name is its clue name, and it has a newspaper.
		Assert.AreEqual( "ParisLisbon", parisLisbon.info.journeySet );
		Assert.AreEqual( "Southern Express", parisLisbon.info.routeNameForUseInClues );
		Assert.IsTrue( parisLisbon.providesNewspaper );
		// journeysForJourneySets groups journeys by their set; ParisLisbon, with no set of its
		// own, is alone in the group named after its key.
		CollectionAssert.AreEqual( new[] { parisLisbon }, map.journeysForJourneySets[ "ParisLisbon" ] );

		var newYorkLondon = Journey( "NewYorkLondon" );
		Assert.AreEqual( "Atlantic liner", newYorkLondon.info.routeNameForUseInClues );
		// SubstituteWord swaps a phrase the journey has its own wording for and hands back any
		// other phrase unchanged.
		Assert.AreEqual( "cabin trunk space", newYorkLondon.SubstituteWord( "luggage rack" ) );
		Assert.AreEqual( "extra space", newYorkLondon.SubstituteWord( "extra space" ) );
		// lacksNewspaper sits beside from and to in the outer object rather than in info, which is
		// why it goes in through journeyKeys.
		Assert.IsFalse( LoadJourney( journeyKeys: "{\"from\":\"London\",\"to\":\"Paris\",\"lacksNewspaper\":true,\"playData\":{\"player-knot\":\"a\",\"depart-knot\":\"b\"}}" ).providesNewspaper );

		Assert.AreEqual( "trains", londonParis.info.transportCategory );
		Assert.AreEqual( "land", londonParis.info.transportMedium );
		Assert.AreEqual( TransportSize.Normal, londonParis.info.transportSize );
		Assert.AreEqual( TransportSize.Small, Journey( "LisbonPontaDelgada" ).info.transportSize );
		Assert.AreEqual( TransportSize.Huge, Journey( "PontaDelgadaNewYork" ).info.transportSize );
		// JourneyTypeForCondition looks up the entry for a tag, such as the "comfortable" and
		// "crowded" tags on ParisLisbon.
		Assert.AreEqual( 80, map.JourneyTypeForCondition( "comfortable" ).healthMod );
		Assert.IsTrue( map.JourneyTypeForCondition( "comfortable" ).singularArticle );
		Assert.IsFalse( map.JourneyTypeForCondition( "crowded" ).singularArticle );
	}

	[UnityTest]
	public IEnumerator ARequiredKeyMissingGivesTheLoadersError() {
		yield return GameDataLoaded();
		// Each loader fails at the first required key it reads, and the assert pins the exception
		// type that failure gives; the message string names the case.
		Assert.Throws<NullReferenceException>( () => LoadCity( "{\"name\":\"No Place\"}" ), "a city without its location" );
		// "Atlantis" is not a key of map.cities, and this journey also lacks playData;
		// KeyNotFoundException rather than NullReferenceException shows the destination lookup
		// fails first.
		Assert.Throws<KeyNotFoundException>( () => LoadJourney( journeyKeys: "{\"from\":\"London\",\"to\":\"Atlantis\"}" ), "a journey to no city" );
		Assert.Throws<NullReferenceException>( () => LoadJourney( journeyKeys: "{\"from\":\"London\",\"to\":\"Paris\"}" ), "a journey without its playData" );
		// Only the luggage block is removed; every other key keeps its valid default.
		Assert.Throws<NullReferenceException>( () => LoadJourney( lacking: "luggage" ), "a journey without its luggage" );
		var itemData = (ItemData)GameResources.Static.itemData;
		Assert.Throws<NullReferenceException>( () => new Item( itemData, "thing", JToken.Parse( "{\"name\":\"Thing\"}" ) ), "an item without its stats" );
		Assert.Throws<NullReferenceException>( () => new GameResources.Conversation.Impl.CastMember( GameResources.Static.conversationData, "Nobody", JToken.Parse( "{\"journeys\":[]}" ) ), "a cast member without a manner" );
		// IconForTransport throws for a transport name it doesn't know, although it returns null
		// for "none" (see the asset checks below).
		Assert.Throws<KeyNotFoundException>( () => GameResources.Static.assetData.IconForTransport( "Balloon" ), "a transport without an icon" );
	}

	[UnityTest]
	public IEnumerator ItemsAndTheirSetLoadWithTheirValues() {
		yield return GameDataLoaded();
		var items = GameResources.Static.itemData.items;
		// Seven items in all; the ones read below are checked by key.
		Assert.AreEqual( 7, items.Count );
		var hat = items[ "top_hat" ];
		Assert.AreEqual( MoneyValue.ForPence( 1500 ), hat.stats.basePrice );
		Assert.AreEqual( ItemType.Attire, hat.type );
		Assert.AreEqual( "Hat", hat.shortDisplayName );
		Assert.AreEqual( "a", hat.article );
		// AreEqual, not AreEquivalent, so the order of the hard-coded markets matters.
		CollectionAssert.AreEqual( new[] { "Paris", "NewYork" }, hat.hardCodedPurchaseMarkets );
		Assert.IsTrue( hat.CanBePurchasedInContinent( "North America" ) );
		var locket = items[ "silver_locket" ];
		Assert.AreEqual( "Silver Locket", locket.shortDisplayName );
		Assert.IsTrue( locket.uniqueItem );
		Assert.IsFalse( locket.canBeUsed );
		var tea = items[ "tin_of_tea" ];
		Assert.IsTrue( tea.canBeUsed );
		Assert.IsTrue( tea.isConsumedByNPC );
		CollectionAssert.AreEqual( new[] { "posh", "earnest" }, tea.npcTypes );
		Assert.AreEqual( 200, tea.healthBoostInConversationWithFogg );
		Assert.IsTrue( tea.IsUseableOnJourney( Journey( "LondonParis" ) ) );
		Assert.IsFalse( items[ "bolt_of_silk" ].CanBePurchasedInContinent( "North America" ) );
		Assert.IsTrue( items[ "continental_timetable" ].inLondonMarketOnAllPlaythroughs );
		Assert.IsFalse( hat.inLondonMarketOnAllPlaythroughs );

		// The hat's set is shared with the travelling cloak, while the locket has no set at all.
		var kit = hat.set;
		Assert.AreEqual( "Explorer's Kit", kit.displayName );
		CollectionAssert.AreEquivalent( new[] { hat, items[ "travelling_cloak" ] }, kit.items );
		Assert.AreEqual( "cold", kit.conditionWithPrimaryHealthEffect );
		Assert.AreEqual( 40, kit.scaleOfEffect );
		Assert.IsTrue( kit.ValidForJourneyAndPurpose( Journey( "PontaDelgadaNewYork" ), ItemPurpose.Health ) );
		Assert.IsFalse( kit.ValidForJourneyAndPurpose( Journey( "LondonParis" ), ItemPurpose.Bribe ) );
		Assert.IsNull( locket.set );
	}

	[UnityTest]
	public IEnumerator CastFactsAndAssetsLoadWithTheirValues() {
		yield return GameDataLoaded();
		var conversation = GameResources.Static.conversationData;
		Assert.AreEqual( 5, conversation.tags.Count );
		Assert.AreEqual( 2, conversation.castMembers.Count );
		var captain = conversation.GetCastMember( "Captain Hale" );
		Assert.AreEqual( "Welcome aboard, young man.", captain.salute );
		Assert.IsTrue( captain.IsOnJourney( Journey( "PontaDelgadaNewYork" ) ) );
		Assert.IsFalse( captain.IsOnJourney( Journey( "NewYorkLondon" ) ) );
		Assert.AreEqual( 7, captain.questionsAndAnswers[ 0 ].Count );
		var carver = conversation.GetCastMember( "Miss Carver" );
		Assert.AreEqual( "Greetings, Passepartout!", carver.salute );
		Assert.AreSame( City( "NewYork" ), carver.departsAtCity );
		Assert.AreEqual( 1, carver.fromDay );
		Assert.IsTrue( conversation.GetCastMember( "Monsieur Fogg" ).isFogg );

		// A plain fact is retold as hearsay; a list's first entry is its text and its last the retelling.
		var factData = GameResources.Static.factData;
		// Passing null means no clues have been used yet; passing a list of used clues leaves them
		// out, so Paris's two clues become one.
		var parisClues = factData.CluesBasedOnFactForCity( City( "Paris" ), null );
		Assert.AreEqual( 2, parisClues.Count );
		Assert.AreEqual( "Paris has more bridges than a visitor can easily count.", parisClues[ 0 ].text );
		Assert.AreEqual( "I'm told Paris has more bridges than a visitor can easily count.", parisClues[ 0 ].StatementInContext( GameData.Clues.Clue.ClueContextType.SpeechFromPassepartout ) );
		Assert.AreEqual( "The cafés of Paris stay open late.", parisClues[ 1 ].text );
		Assert.AreEqual( "I'm told the cafés of Paris stay open until very late.", parisClues[ 1 ].StatementInContext( GameData.Clues.Clue.ClueContextType.SpeechFromPassepartout ) );
		Assert.AreEqual( 1, factData.CluesBasedOnFactForCity( City( "Paris" ), new List<GameData.Clues.Clue> { parisClues[ 0 ] } ).Count );
		// A city with no fact clues gets null, not an empty list.
		Assert.IsNull( factData.CluesBasedOnFactForCity( City( "London" ), null ) );

		var assets = GameResources.Static.assetData;
		Assert.IsNotNull( assets.IconForTransport( "Ferry" ) );
		// "none" gives null, unlike an unknown name such as "Balloon", which throws.
		Assert.IsNull( assets.IconForTransport( "none" ) );
		Assert.AreEqual( "cool", City( "London" ).gradientName );
		Assert.AreEqual( "Harbour", City( "PontaDelgada" ).audioscape.name );
		Assert.AreEqual( "SimpleDayNight", City( "Paris" ).audioscape.name );
		Assert.AreEqual( "Ship", assets.AudioscapeForTransport( "Ferry" ).name );
		// EuropeanTrain has no audioscape of its own and gets TransportFallback.
		Assert.AreEqual( "TransportFallback", assets.AudioscapeForTransport( "EuropeanTrain" ).name );
		Assert.IsNull( assets.AudioscapeWithName( "NONE" ) );
	}

	/// <summary>
	/// The counts must match exactly, and each point must lie within 1e-5 of the expected one, so
	/// float rounding while parsing point strings doesn't fail the check.
	/// </summary>
	static void AssertPoints( Vector2[] expected, IList<Vector2> points ) {
		Assert.AreEqual( expected.Length, points.Count );
		for( int i = 0; i < expected.Length; i++ ) {
			Assert.That( ( expected[ i ] - points[ i ] ).magnitude, Is.LessThan( 1e-5f ), "point " + i );
		}
	}

	[UnityTest]
	public IEnumerator RoutesFollowTheirPointStringsOrRunStraight() {
		yield return GameDataLoaded();
		var london = City( "London" );
		var paris = City( "Paris" );
		// Single() also checks that the journey has exactly one inter-city route; it throws
		// otherwise.
		var channel = Journey( "LondonParis" ).interCityRoutes.Single();
		// The route starts and ends on the cities' own locations, with the section's inner points
		// between them.
		AssertPoints( new[] { london.location, new Vector2( 0.5039f, 0.7830f ), new Vector2( 0.5052f, 0.7800f ), paris.location }, channel.routePoints );
		Assert.AreEqual( "LondonToParisAcrossTheChannel", channel.routeSectionDatas.Single().routeSectionName );
		// The lookup runs the other way, from a list of section names back to the one journey that
		// follows them.
		Assert.AreSame( Journey( "LondonParis" ), map.FindJourneyWhichFollowsRouteSections( new[] { "LondonToParisAcrossTheChannel" } ) );
		var straight = Journey( "ParisLisbon" ).interCityRoutes.Single();
		AssertPoints( new[] { paris.location, City( "Lisbon" ).location }, straight.routePoints );
		// A route built with no section between its cities is an implicit join, and its surface
		// distance is the whole journey's.
		Assert.IsTrue( straight.hasImplicitJoin );
		Assert.AreEqual( straight.surfaceDistance, Journey( "ParisLisbon" ).surfaceDistance );

		// A section is followed backwards too (a tab may follow the comma), a route may pass a waypoint that is
		// no city, and one that would pass through another city runs straight instead.
		var generator = new RouteGenerator( JToken.Parse( "{\"routeSections\":{" +
			"\"Up\":{\"startWaypointName\":\"Paris\",\"endWaypointName\":\"London\",\"pointArrayString\":\"{0.5065, 0.7714}#{0.51,\t0.78}#{0.5, 0.7862}\"}," +
			"\"Out\":{\"startWaypointName\":\"PontaDelgada\",\"endWaypointName\":\"MidOcean\",\"pointArrayString\":\"{0.4287, 0.7097}#{0.36, 0.72}\"}," +
			"\"In\":{\"startWaypointName\":\"MidOcean\",\"endWaypointName\":\"NewYork\",\"pointArrayString\":\"{0.36, 0.72}#{0.2944, 0.7262}\"}," +
			"\"Inland\":{\"startWaypointName\":\"Lisbon\",\"endWaypointName\":\"Paris\",\"pointArrayString\":\"{0.4746, 0.7151}#{0.5065, 0.7714}\"}}}" ), map.cities );
		// "Up" runs Paris to London, so London to Paris takes it reversed: London, then {0.51,
		// 0.78} (written with a tab after the comma), then Paris.
		AssertPoints( new[] { london.location, new Vector2( 0.51f, 0.78f ), paris.location }, generator.GenerateRouteBetweenCities( london, paris ).routePoints );
		// PontaDelgada to NewYork joins "Out" and "In" at MidOcean, a waypoint that is no city.
		CollectionAssert.AreEqual( new[] { "Out", "In" }, generator.GenerateRouteBetweenCities( City( "PontaDelgada" ), City( "NewYork" ) ).routeSectionDatas.Select( data => data.routeSectionName ) );
		// Lisbon to London by sections would take "Inland" to Paris and then "Up", passing through
		// Paris, so the route is just the two end points.
		AssertPoints( new[] { City( "Lisbon" ).location, london.location }, generator.GenerateRouteBetweenCities( City( "Lisbon" ), london ).routePoints );
		// This section's single point {-0.1, 0.5} makes the constructor throw FormatException
		// while the generator is being built, before any route is asked for.
		Assert.Throws<FormatException>( () => new RouteGenerator( JToken.Parse( "{\"routeSections\":{\"West\":{\"startWaypointName\":\"A\",\"endWaypointName\":\"B\",\"pointArrayString\":\"{-0.1, 0.5}\"}}}" ), map.cities ) );
	}

	[UnityTest]
	public IEnumerator TimingWordsSetTheDepartureAndArrivalHours() {
		yield return GameDataLoaded();
		var lisbonPontaDelgada = Journey( "LisbonPontaDelgada" ).info;
		Assert.AreEqual( Time.ForHours( 18 ), lisbonPontaDelgada.departureTime );
		Assert.AreEqual( Time.ForHours( 10 ), lisbonPontaDelgada.arrivalTime );
		// "evening" leaves between 16 and 21, "morning" arrives between 7 and 12; a one-day journey with no words
		// leaves between 8 and 14 and arrives between 17 and 19.
		Assert.That( Journey( "ParisLisbon" ).info.departureTime.hours, Is.InRange( 16, 21 ) );
		Assert.That( Journey( "ParisLisbon" ).info.arrivalTime.hours, Is.InRange( 7, 12 ) );
		Assert.That( LoadJourney().info.departureTime.hours, Is.InRange( 8, 14 ) );
		Assert.That( LoadJourney().info.arrivalTime.hours, Is.InRange( 17, 19 ) );
		// A flexibly timed journey keeps to the latest hour of each window.
		var latest = new Dictionary<string, int> { { "late", 22 }, { "early", 9 }, { "evening", 21 }, { "afternoon", 18 }, { "lateafternoon", 18 }, { "midday", 16 }, { "morning", 12 }, { "0", 19 } };
		foreach( var word in latest ) {
			var info = LoadJourney( "\"flexiblyTimed\":true,\"days\":2,\"timing\":[\"" + word.Key + "\",\"" + word.Key + "\"]" ).info;
			Assert.AreEqual( Time.ForHours( word.Value ), info.departureTime, word.Key );
			Assert.AreEqual( Time.ForHours( word.Value ), info.arrivalTime, word.Key );
		}
		// With no timing values at all, a flexibly timed journey departs at 18.
		Assert.AreEqual( Time.ForHours( 18 ), LoadJourney( "\"flexiblyTimed\":true,\"duration\":5" ).info.departureTime );
		// Read as hours, leaving at 20 for 10 gives 30, which is 6 the next morning.
		Assert.AreEqual( Time.ForHours( 6 ), LoadJourney( "\"duration\":10,\"timing\":[\"20\"]" ).info.arrivalTime );
	}

	[UnityTest]
	public IEnumerator AWeeklySailingMissedTodayIsNextWeek() {
		yield return GameDataLoaded();
		var journeyData = GameData.Static.journeyData;
		// One departure a week, leaving at 10.
		var weekly = LoadJourney( "\"departures\":1,\"timing\":[\"10\",\"12\"]" );
		var sailings = journeyData.ArrayOfSailingsFor( weekly );
		Assert.AreEqual( 1, sailings.Count );
		// Finds which of days 0 to 6 falls on the seeded weekday, through the game's own
		// day-number-to-weekday mapping; First throws if none does.
		int sailingDay = Enumerable.Range( 0, 7 ).First( day => GameData.Static.gameData.DayOfWeekFromDayNumber( day ) == sailings[ 0 ] );
		// At exactly 10:00 on the sailing day it still counts as today (0); an hour later the next
		// sailing is a week away (7), and from midnight the following day it is 6 days.
		Assert.AreEqual( 0, journeyData.DaysUntilNextSailingOfJourneyAfter( weekly, Time.ForDays( sailingDay ) + Time.ForHours( 10 ) ) );
		Assert.AreEqual( 7, journeyData.DaysUntilNextSailingOfJourneyAfter( weekly, Time.ForDays( sailingDay ) + Time.ForHours( 11 ) ) );
		Assert.AreEqual( 6, journeyData.DaysUntilNextSailingOfJourneyAfter( weekly, Time.ForDays( sailingDay + 1 ) ) );
		// A daily train missed today leaves tomorrow.
		var daily = Journey( "LondonParis" );
		// One minute after the daily train's departure on day 3 it has gone, so the next one is a
		// day later.
		Assert.AreEqual( 1, journeyData.DaysUntilNextSailingOfJourneyAfter( daily, Time.ForDays( 3 ) + daily.info.departureTime + Time.ForMinutes( 1L ) ) );
	}

	[UnityTest]
	public IEnumerator TheSeedIndexCyclesThroughTheChapterTitles() {
		yield return GameDataLoaded();
		var random = GameData.Static.random;
		int seedIndex = random.seedIndex;
		int changes = 0;
		// Counts each GameRandomSeedIndexChanged event raised while the test runs.
		EventHandler<DynamicEvent.Args> counter = ( source, args ) => changes++;
		DynamicEvent.AddListener( "GameRandomSeedIndexChanged", counter );
		try {
			random.seedIndex = 0;
			// Reset after setting index 0, since that assignment can raise the event itself.
			changes = 0;
			var titles = new[] { "A Second Attempt", "Once More Around", "The Wager at the Club" };
			// Three calls from index 0 give indices 1, 2 and 0 with the titles in the listed
			// order; each new index is written to user data, and the tweak seed is the hash of the
			// title.
			for( int i = 1; i <= 3; i++ ) {
				random.StartNewSeed();
				Assert.AreEqual( i % 3, random.seedIndex );
				Assert.AreEqual( titles[ i - 1 ], random.currentSeedString );
				Assert.AreEqual( i % 3, Utils.UserData.ReadInt( "Game/Random/gameSeedNum" ) );
				Assert.AreEqual( GameRandom.Hasher( titles[ i - 1 ] ), random.tweakSeed );
			}
			Assert.AreEqual( 3, changes );
			random.seedIndex = 0;
			// Assigning the index it already has raises no event.
			Assert.AreEqual( 3, changes, "setting the same index again" );
			// A non-negative debugFixedSeedIndex overrides whatever index is assigned; a negative
			// one, here -7, lets the assignment through.
			random.debugFixedSeedIndex = 2;
			random.seedIndex = 1;
			Assert.AreEqual( 2, random.seedIndex );
			random.debugFixedSeedIndex = -7;
			random.seedIndex = 1;
			Assert.AreEqual( 1, random.seedIndex );
		} finally {
			// The listener goes first so restoring the index isn't counted, and the fixed index is
			// cleared before seedIndex is restored, or the override would win over the restored
			// value.
			DynamicEvent.RemoveListener( "GameRandomSeedIndexChanged", counter );
			random.debugFixedSeedIndex = -1;
			random.seedIndex = seedIndex;
		}
	}

	[UnityTest]
	public IEnumerator SeededPicksAreStableAndInRange() {
		yield return GameDataLoaded();
		var random = GameData.Static.random;
		// The seven weekdays, as the enum values 0 to 6.
		var weekdays = Enumerable.Range( 0, 7 ).Select( day => (Weekday)day ).ToList();
		foreach( var seed in new[] { "LondonLondonParis", "ParisParisLisbon", "NewYorkNewYorkLondon" } ) {
			// The same string must give the same value, in the range 0 inclusive to 1 exclusive.
			float value = random.TweakValueForString( seed );
			Assert.That( value, Is.GreaterThanOrEqualTo( 0f ).And.LessThan( 1f ) );
			Assert.AreEqual( value, random.TweakValueForString( seed ) );
			// With an array length of 3, the picked index must be 0, 1 or 2.
			Assert.That( random.TweakIndexForArrayWithSeedString( 3, seed ), Is.InRange( 0, 2 ) );
			// A journey sailing n times a week gets n different weekdays.
			for( int departures = 1; departures <= 7; departures++ ) {
				// For each count from 1 to 7 the pick must hold that many distinct weekdays, and a
				// second call with the same seed must give the same list.
				var days = random.CreateBooleanCombinationFromArrayWithSeed( weekdays, departures, seed );
				Assert.AreEqual( departures, days.Distinct().Count(), seed + " " + departures );
				CollectionAssert.AreEqual( days, random.CreateBooleanCombinationFromArrayWithSeed( weekdays, departures, seed ) );
			}
		}
		// Zero departures gives null, not an empty list.
		Assert.IsNull( random.CreateBooleanCombinationFromArrayWithSeed( weekdays, 0, "none" ) );
	}
}
