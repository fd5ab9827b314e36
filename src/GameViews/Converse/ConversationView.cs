using System.Collections.Generic;
using GameResources.Conversation;
using GameResources.Items;
using GameResources.MapData;
using Game.Conversation;
using UnityEngine;
using UnityEngine.UI;

namespace GameViews.Converse
{
    /// <summary>
    /// The conversation screen: the character's portrait, the latest line from each side and the
    /// player's choices, laid out by the options view. Every choice moves the conversation on and
    /// shows it afresh; goodbye, always offered last, asks for the screen to close.
    /// </summary>
    public class ConversationView : ShowHideViewUsingAnimatorBase, IConversationView
    {
        public ConverseOptionsView optionsView;
        public Image characterImage;
        public Text characterDialogText;
        public Text playerDialogText;

        private IConversation conversation;

        private void Awake()
        {
            showHideAnimator = GetComponent<Animator>();

            optionsView.conversationView = this;
            optionsView.OnClickItemConversationOptionButton += HandleOnClickItem;
            optionsView.OnClickTopicStarterConversationOptionButton += HandleOnClickTopicStarter;
            optionsView.OnClickLinkConversationOptionButton += HandleOnClickLink;
        }

        /// <summary>
        /// The conversation runs on the player's active journey, which is the journey given. A
        /// character without a portrait is shown without one.
        /// </summary>
        public void StartConversationWithCharacterOnJourney(ICastMember withCharacter, IJourneyInfo journey)
        {
            conversation = new Conversation(withCharacter, (Game.ActiveJourney)Game.Static.player.activeJourney);

            ConversationCharacterData characterData = withCharacter.characterImage;
            characterImage.sprite = characterData != null ? characterData.sprite : null;
            characterImage.enabled = characterImage.sprite != null;

            optionsView.conversationDone = false;
            ShowConversation();

            isShown = true;
        }

        /// <summary>
        /// Once the conversation is done only goodbye is left. The subheading is read after the
        /// choices, since working them out can clear it.
        /// </summary>
        private void ShowConversation()
        {
            playerDialogText.text = conversation.playerDialog;
            characterDialogText.text = conversation.characterDialog;

            optionsView.ClearOptions();

            if (conversation.conversationIsDone)
            {
                optionsView.conversationDone = true;
            }
            else
            {
                AddTopicStarters(conversation.topicsForUI);
                AddLinks(conversation.linksForUI);
                AddItemButtons(conversation.itemButtonsForUI);

                optionsView.SetSubheading(conversation.subHeading);
            }

            optionsView.AddTopicStarter(ConversationTopic.GoodbyeTopicWithText(conversation.goodbyeForUI));
        }

        private void AddTopicStarters(IList<ConversationTopic> topics)
        {
            if (topics != null)
            {
                foreach (ConversationTopic topic in topics)
                {
                    optionsView.AddTopicStarter(topic);
                }
            }
        }

        private void AddLinks(IList<ConverseLink> links)
        {
            if (links != null)
            {
                foreach (ConverseLink link in links)
                {
                    optionsView.AddLink(link);
                }
            }
        }

        private void AddItemButtons(IList<IItem> items)
        {
            if (items != null)
            {
                foreach (IItem item in items)
                {
                    optionsView.AddItemButton(item);
                }
            }
        }

        private void HandleOnClickItem(IItem item)
        {
            conversation.UseItemInConversation(item);
            ShowConversation();
        }

        /// <summary>
        /// Goodbye leaves the options disabled while the listener closes the screen.
        /// </summary>
        private void HandleOnClickTopicStarter(ConversationTopic topic)
        {
            if (topic.categoryType == ConversationTopic.CategoryType.Goodbye)
            {
                DynamicEvent.Raise(Constants.kEvent_ConverseViewControllerRequestedExit);
                return;
            }

            conversation.ContinueWithTopic(topic);
            ShowConversation();
        }

        private void HandleOnClickLink(ConverseLink link)
        {
            conversation.ContinueWithLink(link);
            ShowConversation();
        }

        protected override void OnFullyHiddenBegin()
        {
            optionsView.ClearOptions();

            base.OnFullyHiddenBegin();
        }
    }
}
