/*
 * Builds and runs the numbered list of reply buttons on a conversation screen. The Add methods
 * instantiate a button from the matching prefab, give it this view and its payload (item, topic or
 * link), subscribe to its click and append it to the list, whose order is also the number-key
 * order. Any click, by mouse or key, comes back through HandleOnClickButton, which dispatches on
 * the button's concrete type, raises the matching public event and fades the info text out.
 * ClearOptions tears the list down between rounds, and conversationDone locks the header against
 * further subheadings.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using GameResources.Items;
using Game.Conversation;

namespace GameViews.Converse
{
    public class ConverseOptionsView : MonoBehaviour
    {
        public ConversationView conversationView;
        public ItemConversationOptionButton itemConversationOptionButtonPrefab;
        public TopicStarterConversationOptionButton topicStarterConversationOptionButtonPrefab;
        public LinkConversationOptionButton linkConversationOptionButtonPrefab;

        public Text optionsHeader;
        public Text infoText;
        /// <summary>
        /// Drives infoText's alpha; Update advances it and applies it each frame.
        /// </summary>
        private FloatTween infoTextOpacityTween;
        /// <summary>
        /// Opacity units per second: a full fade from 0 to 1 is given 1 / 2.5 = 0.4 seconds.
        /// </summary>
        private float infoTextFadeSpeed = 2.5f;

        public RectTransform optionsContainer;

        /// <summary>
        /// Holds the live buttons in display order; index i is selected by number key i + 1.
        /// </summary>
        private List<ConversationOptionButton> options;

        public bool _conversationDone = false;
        public bool conversationDone
        {
            get
            {
                return _conversationDone;
            }
            // Setting true blanks optionsHeader and makes SetSubheading a no-op; setting false
            // leaves the header empty until the next SetSubheading.
            set
            {
                _conversationDone = value;

                if (_conversationDone)
                {
                    optionsHeader.text = string.Empty;
                }
            }
        }

        //
        // Methods
        //
        private void Awake()
        {
            options = new List<ConversationOptionButton>();
            infoTextOpacityTween = new FloatTween(0f);
        }

        private void Update()
        {
            int getNumberKey = InputX.GetNumberKey();
            // Number keys are 1-based while the list is 0-based, so pressing 2 clicks options[1];
            // a key outside the list's range does nothing.
            if (options.IsIndexValid(getNumberKey - 1))
            {
                options[getNumberKey - 1].Click();
            }

            infoTextOpacityTween.Loop();
            // Only the alpha of infoText changes; its RGB is kept.
            infoText.color = infoText.color.SetAlpha(infoTextOpacityTween.currentValue);
        }

        public void SetInfoText(string text)
        {
            // Empty text leaves infoText.text unchanged, so the old message stays visible while it
            // fades out.
            if (text.IsNullOrEmpty())
            {
                // The duration scales with the distance left to travel, so the fade speed stays
                // constant: from opacity 0.5 the fade-out gets 0.5 / 2.5 = 0.2 seconds.
                infoTextOpacityTween.Tween(0f, infoTextOpacityTween.currentValue / infoTextFadeSpeed);
            }
            else
            {
                infoTextOpacityTween.Tween(1f, (1f - infoTextOpacityTween.currentValue) / infoTextFadeSpeed);
                infoText.text = text;
            }
        }

        public void AddItemButton(IItem item)
        {
            ItemConversationOptionButton itemConversationOptionButton = Instantiate<ItemConversationOptionButton>(itemConversationOptionButtonPrefab);
            itemConversationOptionButton.optionsView = this;
            itemConversationOptionButton.item = item;
            itemConversationOptionButton.OnClick += HandleOnClickButton;
            // worldPositionStays is false, so the button keeps its prefab's local layout values
            // under the container.
            itemConversationOptionButton.transform.SetParent(optionsContainer, false);
            options.Add(itemConversationOptionButton);
        }

        public void AddTopicStarter(ConversationTopic conversationTopic)
        {
            TopicStarterConversationOptionButton topicStarterConversationOptionButton = Instantiate<TopicStarterConversationOptionButton>(topicStarterConversationOptionButtonPrefab);
            topicStarterConversationOptionButton.optionsView = this;
            topicStarterConversationOptionButton.conversationTopic = conversationTopic;
            topicStarterConversationOptionButton.OnClick += HandleOnClickButton;
            topicStarterConversationOptionButton.transform.SetParent(optionsContainer, false);
            options.Add(topicStarterConversationOptionButton);
        }

        public void AddLink(ConverseLink link)
        {
            LinkConversationOptionButton linkConversationOptionButton = Instantiate<LinkConversationOptionButton>(linkConversationOptionButtonPrefab);
            linkConversationOptionButton.optionsView = this;
            linkConversationOptionButton.link = link;
            linkConversationOptionButton.OnClick += HandleOnClickButton;
            linkConversationOptionButton.transform.SetParent(optionsContainer, false);
            options.Add(linkConversationOptionButton);
        }

        private void HandleOnClickButton(ConversationOptionButton option)
        {
            // Dispatch on concrete type; a button of any other subclass is ignored and does not
            // clear the info text.
            if (option is ItemConversationOptionButton)
            {
                HandleOnClickItemButton((ItemConversationOptionButton)option);
            }
            else if (option is TopicStarterConversationOptionButton)
            {
                HandleOnClickTopicStarterButton((TopicStarterConversationOptionButton)option);
            }
            else if (option is LinkConversationOptionButton)
            {
                HandleOnClickLinkButton((LinkConversationOptionButton)option);
            }
        }

        private void HandleOnClickItemButton(ItemConversationOptionButton option)
        {
            // The null check skips raising an event that has no subscribers.
            if (OnClickItemConversationOptionButton != null)
            {
                OnClickItemConversationOptionButton(option.item);
            }

            // Each handler clears the info text after raising its event, in the same way for all
            // three button kinds.
            SetInfoText(string.Empty);
        }

        private void HandleOnClickTopicStarterButton(TopicStarterConversationOptionButton option)
        {
            if (OnClickTopicStarterConversationOptionButton != null)
            {
                OnClickTopicStarterConversationOptionButton(option.conversationTopic);
            }

            SetInfoText(string.Empty);
        }

        private void HandleOnClickLinkButton(LinkConversationOptionButton option)
        {
            if (OnClickLinkConversationOptionButton != null)
            {
                OnClickLinkConversationOptionButton(option.link);
            }

            SetInfoText(string.Empty);
        }

        public void ClearOptions()
        {
            foreach (ConversationOptionButton conversationOptionButton in options)
            {
                // Destroy is deferred to the end of the frame, so the handler is removed first to
                // keep a late click from reaching this view.
                conversationOptionButton.OnClick -= HandleOnClickButton;

                Destroy(conversationOptionButton.gameObject);
            }

            // Emptying the list stops Update from clicking buttons that are about to be destroyed.
            options.Clear();
        }

        public void DisableOptions()
        {
            // Buttons stay in the list and on screen; only SetEnabled(false) is applied to each.
            foreach (ConversationOptionButton conversationOptionButton in options)
            {
                conversationOptionButton.SetEnabled(false);
            }
        }

        public void SetSubheading(string subheading)
        {
            if (conversationDone)
            {
                return;
            }

            optionsHeader.text = subheading;
        }

        //
        // Events
        //
        public delegate void OnClickItemConversationOptionButtonEvent(IItem item);
        public event OnClickItemConversationOptionButtonEvent OnClickItemConversationOptionButton;

        public delegate void OnClickTopicStarterConversationOptionButtonEvent(ConversationTopic topicStarter);
        public event OnClickTopicStarterConversationOptionButtonEvent OnClickTopicStarterConversationOptionButton;

        public delegate void OnClickLinkConversationOptionButtonEvent(ConverseLink linkChosen);
        public event OnClickLinkConversationOptionButtonEvent OnClickLinkConversationOptionButton;
    }
}
