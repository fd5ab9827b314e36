// The conversation view: the character's portrait, the latest line from each side, and the list of the player's
// choices with its heading and hint line, filled from the three option button prefabs.
using UnityEngine;
using UnityEngine.UI;
using GameViews.Converse;

namespace Start {
	public static partial class Views {
		public static GameObject ConversationView( GameObject parent ) {
			var root = Build.Obj( "ConversationView", parent );
			var canvas = Build.Ui( "ConversationCanvas", root );
			canvas.AddComponent<Canvas>();

			var panel = Build.Ui( "Panel", canvas );
			( (RectTransform)panel.transform ).sizeDelta = new Vector2( 800f, 500f );
			panel.AddComponent<Image>();
			var characterImage = Build.Ui<Image>( "CharacterImage", panel );
			var characterDialog = Build.Ui<Text>( "CharacterDialogText", panel );
			var playerDialog = Build.Ui<Text>( "PlayerDialogText", panel );

			var options = Build.Ui( "Options", panel );
			var optionsHeader = Build.Ui<Text>( "OptionsHeader", options );
			var infoText = Build.Ui<Text>( "InfoText", options );
			var container = Build.Ui<VerticalLayoutGroup>( "OptionsContainer", options );
			container.childForceExpandHeight = false;
			var optionsView = options.AddComponent<ConverseOptionsView>();
			optionsView.optionsHeader = optionsHeader;
			optionsView.infoText = infoText;
			optionsView.optionsContainer = (RectTransform)container.transform;
			optionsView.itemConversationOptionButtonPrefab = ConversationParts.OptionPrefab<ItemConversationOptionButton>( "ItemOptionButton" );
			optionsView.topicStarterConversationOptionButtonPrefab = ConversationParts.OptionPrefab<TopicStarterConversationOptionButton>( "TopicStarterOptionButton" );
			optionsView.linkConversationOptionButtonPrefab = ConversationParts.OptionPrefab<LinkConversationOptionButton>( "LinkOptionButton" );

			// The view's animator is on the view's own object.
			Build.ShowHideAnimator( root );
			var view = root.AddComponent<global::GameViews.Converse.ConversationView>();
			view.optionsView = optionsView;
			view.characterImage = characterImage;
			view.characterDialogText = characterDialog;
			view.playerDialogText = playerDialog;
			return root;
		}

		/// The parts of the conversation view: the option buttons.
		static class ConversationParts {
			/// A button row labelled by a Text child; the option script hooks its own click to the Button.
			public static T OptionPrefab<T>( string name ) where T : ConversationOptionButton {
				var option = Build.Prefab( name, true );
				( (RectTransform)option.transform ).sizeDelta = new Vector2( 400f, 40f );
				option.AddComponent<LayoutElement>().minHeight = 40f;
				option.AddComponent<Image>();
				option.AddComponent<Button>();
				Build.Ui<Text>( "Text", option );
				return option.AddComponent<T>();
			}
		}
	}
}
