using System.Collections.Generic;
using System.Linq;
using valdetor.Engine.Model.Super;

namespace valdetor.Engine.Chatbot
{
    /// <summary>
    /// Sample prompts recommended to the chatbot's user: general ones, or, once a case view is set,
    /// ones that name the activities of that dataset (most frequent first), handed out a few at a time.
    /// </summary>
    public class ChatbotPromptRecommendations
    {
        private const int CaseViewSamplesAtStart = 5;

        private SuperCaseView? _caseView;
        private IEnumerator<string>? _caseViewPrompts;

        public List<ChatbotPromptSample> PromptSampleList { get; } = new List<ChatbotPromptSample>();

        /// <summary>Raised by AddMoreSamples with the list and how many were added.</summary>
        public event AddMoreSamplesDelegate? SamplesAddedEvent;

        public void AddInitialSamples()
        {
            foreach (var prompt in new[]
            {
                "Show the most frequent variants",
                "Show the cases with the longest duration",
                "Show the frequency of each activity",
                "Show the cases that took longer than the average case duration",
                "Show the process map of the most frequent variant",
            })
                AddSample(prompt);
        }

        /// <summary>
        /// Makes the samples dataset-specific: the list is replaced by the first prompts for this case
        /// view. Setting the same case view again keeps the list as it is.
        /// </summary>
        public void SetCaseView(SuperCaseView caseView)
        {
            if (ReferenceEquals(caseView, _caseView))
                return;
            _caseView = caseView;
            _caseViewPrompts = CaseViewPrompts(caseView).GetEnumerator();
            PromptSampleList.Clear();
            AddFromCaseView(CaseViewSamplesAtStart);
        }

        /// <summary>Adds up to <paramref name="count"/> further prompts for the case view and raises SamplesAddedEvent.</summary>
        public void AddMoreSamples(int count)
        {
            var added = AddFromCaseView(count);
            SamplesAddedEvent?.Invoke(PromptSampleList, added);
        }

        private int AddFromCaseView(int count)
        {
            int added = 0;
            while (added < count && _caseViewPrompts != null && _caseViewPrompts.MoveNext())
            {
                if (AddSample(_caseViewPrompts.Current))
                    added++;
            }
            return added;
        }

        private bool AddSample(string prompt)
        {
            if (PromptSampleList.Any(s => s.Prompt == prompt))
                return false;
            PromptSampleList.Add(new ChatbotPromptSample { Prompt = prompt });
            return true;
        }

        private static IEnumerable<string> CaseViewPrompts(SuperCaseView caseView)
        {
            var activities = caseView.GetFrequencySortedActivities();
            foreach (var activity in activities)
            {
                yield return $"Show the cases that contain the activity '{activity}'";
                yield return $"Show the cases that do not contain the activity '{activity}'";
            }
            for (int i = 0; i + 1 < activities.Length; i++)
                yield return $"Show the cases where '{activities[i]}' is followed by '{activities[i + 1]}'";
        }
    }
}
