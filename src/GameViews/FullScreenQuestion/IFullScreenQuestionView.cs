/*
 * Full-screen question view: QuestionData bundles a title, content text and possible responses for
 * ShowWithQuestion, and the same three values are also separately settable properties.
 */
namespace GameViews.FullScreenQuestion
{
    using System.Collections.Generic;

    public struct QuestionData {
        public string titleText;
        public string contentText;
        public IList<PossibleResponseData> possibleResponses;
    }

    public interface IFullScreenQuestionView : IShowHideView {
        void ShowWithQuestion(QuestionData question);

        string titleText { get; set; }
        string contentText { get; set; }
        IList<PossibleResponseData> possibleResponses { get; set; }
    }

}
