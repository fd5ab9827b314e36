/*
 * Loops one story in a StoryView for testing: Start shows the content picked in the inspector, and
 * each time the view raises StoryViewDidComplete it hides the view, resets story chunks while
 * keeping logic state, clears the view and shows the story again one second later. The enum
 * member's name is passed as the content name, with polar_death mapped to other content and extra
 * state.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace GameViews.Story
{
    public class StoryViewTester : MonoBehaviour
    {
        public GameObject storyView;
        protected StoryView _storyView;

        public ContentToTest contentToTest;
        public StorySkin skin;

        void Start()
        {
            _storyView = storyView.GetComponent<StoryView>();

            ShowStory();

            // The listener is never removed, so the show, complete and restart cycle repeats as
            // long as this object exists.
            DynamicEvent.AddListener("StoryViewDidComplete", delegate (object src, DynamicEvent.Args args) {
                _storyView.HideAndThenDoAction(delegate () {
                    _storyView.story.state.ResetChunksPreservingLogic();
                    _storyView.ClearStory();

                    AfterDelay(1f, ShowStory);
                });
            });
        }

        private void AfterDelay(float delayTime, System.Action action)
        {
            StartCoroutine(AfterDelayCoroutine(delayTime, action));
        }
        
        /// <summary>
        /// Waits scaled game time, so the one second delay stretches or shrinks with
        /// Time.timeScale.
        /// </summary>
        private IEnumerator AfterDelayCoroutine(float delay, System.Action action)
        {
            yield return new WaitForSeconds(delay);
            action();
        }
        public enum ContentToTest {
            london,
            paris_first_time,
            nice,
            alexandria,
            amsterdam,
            batavia_intro,
            beijing,
            belem_day,
            bloemfontein,
            burlington,
            cambridge_night,
            paris_to_amsterdam,
            copenhagen,
            prologue,
            nice_to_rome,
            read_newspaper,
            polar_death,
            generic_explore_content,
            novorossiysk,
            ending_text
        }

        void ShowStory()
        {
            string contentName = contentToTest.ToString();
            // polar_death is not loaded by its own name; it loads read_final_newspaper after
            // setting a read count to 1 and youre_dead to 1 so that content runs with that state.
            if (contentName == "polar_death")
            {
                contentName = "read_final_newspaper";
                _storyView.story.state.CurrentLogicContext.ReadCounts[":foggdies_polar:__default_paragraph_0"] = 1;
                _storyView.story.state.SetVariable("youre_dead", 1);
            }

            _storyView.SetupStory(contentName, skin);
            _storyView.Show();

            if (skin == StorySkin.Prologue)
            {
                // Only the Prologue skin enables the Image on the scene object found at
                // /Background/Panel.
                var backgroundImage = GameObject.Find("/Background/Panel").GetComponent<Image>();
                backgroundImage.enabled = true;
            }
        }

        void Update()
        {
        }
    }
}
