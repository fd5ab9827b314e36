using UnityEngine;
using UnityEngine.UI;

namespace GameViews.Converse
{
    /// <summary>
    /// One choice in the conversation's options list, labelled by its Text. A click, from its
    /// Button or from a number key through the options view, disables every option, so only one
    /// choice counts, and is then passed on with OnClick. A disabled option ignores clicks.
    /// </summary>
    public abstract class ConversationOptionButton : MonoBehaviour
    {
        private ConverseOptionsView _optionsView;
        private Button button;
        private Text text;
        private bool isEnabled = true;

        public ConverseOptionsView optionsView
        {
            set { _optionsView = value; }
        }

        public delegate void OnClickEvent(ConversationOptionButton conversationOptionButton);
        public event OnClickEvent OnClick;

        private void Awake()
        {
            button = GetComponentInChildren<Button>();
            text = GetComponentInChildren<Text>();

            if (button != null)
            {
                button.onClick.AddListener(Click);
            }
        }

        public void Click()
        {
            if (!isEnabled)
            {
                return;
            }

            _optionsView.DisableOptions();

            if (OnClick != null)
            {
                OnClick(this);
            }
        }

        public void SetEnabled(bool enable)
        {
            isEnabled = enable;

            if (button != null)
            {
                button.interactable = enable;
            }
        }

        protected void SetText(string label)
        {
            text.text = label;
        }
    }
}
