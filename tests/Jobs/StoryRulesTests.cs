// Rules of the story engine (src/Teltedor) that the city's stories rest on, checked on small stories of their own.
using System.Collections.Generic;
using NUnit.Framework;
using UnityEngine;
using Teltedor;

/// <summary>
/// Builds small stories from inline JSON with StoryFrom and checks two engine rules: building
/// blocks are resolved from the current stitch's knot outward to the story root, and ResetAll
/// reports the starting variable values to an attached observer. StoryFrom adds the Story component
/// to an inactive object, so Awake runs only when called by hand, after mainJSON is set. Each test
/// destroys that object in a finally.
/// </summary>
public class StoryRulesTests {
	/// A story read from that JSON (single quotes stand for double quotes), as the Story component reads its file.
	static Story StoryFrom( string json ) {
		var owner = new GameObject( "Story" );
		owner.SetActive( false );
		var story = owner.AddComponent<Story>();
		// Every single quote becomes a double quote, so the JSON text cannot hold a literal
		// apostrophe.
		story.mainJSON = new TextAsset( json.Replace( '\'', '"' ) );
		story.Awake();
		return story;
	}

	class HeardVariables : Dictionary<string, object>, IStoryVariableObserver {
		public void OnVariableChanged( string variableName, object newValue ) { this[ variableName ] = newValue; }
	}

	[Test]
	public void BuildingBlocksAreFoundFromTheStitchsKnotOutwards() {
		// From the quay stitch in port, greet is found only at the root, while place is found in
		// port first and gives 'the quay'. greet's return adds 1 to n, so 41 + 1 gives 42.
		var story = StoryFrom( @"{ 'initial': 'start', 'variables': {},
			'buildingBlocks': {
				'greet': [ 'Hello ', { 'buildingBlockValue': 'who' }, '. ', { 'return': { 'func': 'Add', 'params': [ { 'buildingBlockValue': 'n' }, 1 ] } } ],
				'place': 'the square' },
			'stitches': {
				'start': { 'content': 'x' },
				'port': { 'initial': 'quay', 'variables': {},
					'buildingBlocks': { 'place': 'the quay' },
					'stitches': { 'quay': { 'content': [
						{ 'buildingBlock': 'greet', 'params': { 'who': 'Ann', 'n': 41 } },
						' at ', { 'buildingBlock': 'place', 'params': {} } ] } } } } }" );
		try {
			var chunk = story.ContinueFrom( ":port" );
			Assert.AreEqual( "Hello Ann. 42 at the quay", string.Join( "", chunk.Content ) );
		} finally {
			Object.Destroy( story.gameObject );
		}
	}

	[Test]
	public void ResetTellsTheObserverTheStartingValues() {
		var story = StoryFrom( @"{ 'initial': 'start', 'variables': { 'money': 100 }, 'stitches': { 'start': { 'content': 'x' } } }" );
		try {
			// Money is changed before the observer is attached, so any report the observer gets
			// about money comes from ResetAll.
			story.state.SetVariable( "money", 50 );
			var heard = new HeardVariables();
			story.state.storyVariableObserver = heard;
			story.ResetAll();
			Assert.AreEqual( 100, System.Convert.ToInt32( heard[ "money" ] ) );
		} finally {
			Object.Destroy( story.gameObject );
		}
	}
}
