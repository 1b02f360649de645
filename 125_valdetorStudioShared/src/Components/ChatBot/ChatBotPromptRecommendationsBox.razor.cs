/*
 * Shows one recommended chatbot prompt at a time, with arrows to step through the list, a "Try It"
 * button that passes the shown prompt to the parent, and a "Show More" control that fetches extra
 * prompts when a case view is set. OnInitialized builds the recommendations object, subscribes to
 * its samples-added event, seeds samples and shows the first prompt. Navigation and loading work
 * on shared state: SkipAmount (a 1-based position), CurrentPrompt, ShowLoadMoreMessage and
 * Loading. BuildRenderTree reads that state on each render. When Load More adds samples, the event
 * handler clears Loading and advances to the first new prompt.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using valdetor.Engine.Chatbot;
using valdetor.Studio.Shared.Resources;

namespace valdetor.Studio.Shared.Components.ChatBot
{
    /// <summary>
    /// Component that displays recommended prompts for the ChatBot
    /// </summary>
    public class ChatBotPromptRecommendationsBox : ComponentBase
    {
        #region Dependency Injection

        /// <summary>
        /// Localizer for the button and link captions; the keys are looked up on every render, so
        /// the shown text follows the current culture.
        /// </summary>
        [Inject]
        public required IStringLocalizer<SharedResources> L { get; set; }

        #endregion

        #region Parameters

        /// <summary>
        /// The case view (optional) to filter prompts to dataset-specific ones
        /// </summary>
        [Parameter]
        public Engine.Model.Super.SuperCaseView? CaseView { get; set; }

        /// <summary>
        /// Callback when user clicks "Try It" with a prompt
        /// </summary>
        [Parameter]
        public EventCallback<string> OnTryQuery { get; set; }

        #endregion

        #region Public Properties

        /// <summary>
        /// The prompt recommendations from the chatbot
        /// </summary>
        public ChatbotPromptRecommendations? PromptRecommendations { get; private set; }

        /// <summary>
        /// The currently displayed prompt
        /// </summary>
        public string? CurrentPrompt { get; private set; }

        /// <summary>
        /// Whether to show the "Load More" option
        /// </summary>
        public bool ShowLoadMoreMessage { get; private set; }

        /// <summary>
        /// Whether the component is loading more prompts
        /// </summary>
        public bool Loading { get; private set; }

        #endregion

        #region Lifecycle Methods

        /// <summary>
        /// After the first render, load samples when the recommendations hold none yet
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // The condition holds only when the sample list exists and is empty; a null list makes
            // the comparison false. Because OnInitialized already seeded samples, this runs only
            // when that seeding produced none.
            if (firstRender && PromptRecommendations?.PromptSampleList?.Any() == false)
            {
                // With a case view, samples come from SetCaseView; otherwise the generic initial
                // samples are added again.
                if (CaseView != null)
                {
                    PromptRecommendations?.SetCaseView(CaseView);
                }
                else
                {
                    PromptRecommendations?.AddInitialSamples();
                }
                SetPrompt();
                // The short delay yields before the re-render, so the prompt set above appears
                // after the first paint.
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// Initialize the component and register for sample added event
        /// </summary>
        protected override void OnInitialized()
        {
            // Each component owns its own recommendations instance and subscribes once here, so
            // any samples added later reach this component through the event.
            PromptRecommendations = new ChatbotPromptRecommendations();
            PromptRecommendations.SamplesAddedEvent += PromptRecommendations_SamplesAddedEvent;
            // Generic samples are added first; a case view, if present, is applied afterwards
            // through SetCaseView.
            PromptRecommendations?.AddInitialSamples();

            // If a CaseView is provided, use it to get dataset-specific prompts
            if (CaseView != null)
            {
                // OnInitialized runs once, so a CaseView set here is not re-applied when the
                // parameter later changes; LoadMore and OnAfterRenderAsync pass the current value
                // again.
                PromptRecommendations?.SetCaseView(CaseView);
            }
            // With SkipAmount still at its initial 1, this shows the list's first prompt if one
            // exists.
            SetPrompt();
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Handle when new prompt samples are added (e.g., after Load More)
        /// </summary>
        private async void PromptRecommendations_SamplesAddedEvent(List<ChatbotPromptSample> PromptSampleList, int addedCount)
        {
            // Clearing Loading swaps the spinner back to the prompt text before moving on.
            Loading = false;
            StateHasChanged();
            // Before Load More, SkipAmount sits at the old Count, so ViewNext now steps onto the
            // first added prompt. For example, at 5 of 5, adding five samples makes the count 10,
            // and ViewNext moves to 6.
            await ViewNext();
        }

        /// <summary>
        /// Display the next prompt
        /// </summary>
        private async Task ViewNext()
        {
            if (PromptRecommendations != null)
            {
                // SkipAmount is a 1-based position kept within 1..Count. Stopping at Count makes
                // Next offer Load More on the last prompt instead of running past the list.
                if (SkipAmount < PromptRecommendations.PromptSampleList!.Count())
                {
                    SkipAmount++;
                    SetPrompt();
                }
                else
                {
                    // Reaching the last prompt offers more only when a case view exists, because
                    // LoadMore does nothing without one.
                    ShowLoadMoreMessage = CaseView != null;
                }
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// Load more prompts from the chatbot
        /// </summary>
        private async Task LoadMore()
        {
            // Without a case view the click is ignored; the control is not rendered in that case
            // anyway.
            if (CaseView != null)
            {
                ShowLoadMoreMessage = false;
                Loading = true;
                // Yielding and re-rendering here shows the spinner and hides Show More before
                // AddMoreSamples is called.
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);

                PromptRecommendations?.SetCaseView(CaseView);
                // Requests five more samples; the UI updates through
                // PromptRecommendations_SamplesAddedEvent rather than here.
                PromptRecommendations?.AddMoreSamples(5);
            }
        }

        /// <summary>
        /// Display the previous prompt
        /// </summary>
        private async Task ViewPrevious()
        {
            // Position 1 is the lower bound, so clicking back on the first prompt does nothing and
            // causes no re-render.
            if (SkipAmount > 1)
            {
                SkipAmount--;
                SetPrompt();
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// User clicked "Try It" - use the prompt in a new query
        /// </summary>
        private async Task HandleUseQuery()
        {
            // A blank or unset prompt is not sent to the parent callback.
            if (!string.IsNullOrWhiteSpace(CurrentPrompt))
            {
                await OnTryQuery.InvokeAsync(CurrentPrompt);
            }
        }

        /// <summary>
        /// Set the current prompt to display
        /// </summary>
        private void SetPrompt()
        {
            // SkipAmount is 1-based, so position 1 reads index 0. ElementAtOrDefault returns null
            // past the end instead of throwing.
            var prompt = PromptRecommendations?
                .PromptSampleList?
                .ElementAtOrDefault(SkipAmount - 1);

            // When the slot is missing or its text is blank, CurrentPrompt keeps its previous
            // value rather than being cleared.
            if (prompt != null && !string.IsNullOrWhiteSpace(prompt.Prompt))
            {
                CurrentPrompt = prompt.Prompt;
            }
        }

        #endregion

        #region Rendering

        /// <summary>
        /// An icon markup shared by the hidden and the visible Show More controls.
        /// </summary>
        private const string EyeIconMarkup = "<svg xmlns=\"http://www.w3.org/2000/svg\" class=\"tw-h-3 tw-w-3 tw-fill-current\" viewBox=\"0 0 24 24\"><path d=\"M15 12c0 1.657-1.343 3-3 3s-3-1.343-3-3c0-.199.02-.393.057-.581 1.474.541 2.927-.882 2.405-2.371.174-.03.354-.048.538-.048 1.657 0 3 1.344 3 3zm-2.985-7c-7.569 0-12.015 6.551-12.015 6.551s4.835 7.449 12.015 7.449c7.733 0 11.985-7.449 11.985-7.449s-4.291-6.551-11.985-6.551zm-.015 12c-2.761 0-5-2.238-5-5 0-2.761 2.239-5 5-5 2.762 0 5 2.239 5 5 0 2.762-2.238 5-5 5z\"></path></svg>\r\n                ";

        /// <summary>
        /// Both Show More variants share this class list; the left one adds tw-invisible.
        /// </summary>
        private const string LoadMoreClass = "tw-rounded-full tw-text-tiny tw-flex tw-space-x-2 tw-items-center tw-justify-center tw-px-3 tw-py-1 tw-text-secondary hover:tw-text-white tw-font-medium tw-cursor-pointer tw-bg-invisible hover:tw-bg-primary";

        /// <summary>
        /// Shared styling for the previous and next arrow icons.
        /// </summary>
        private const string ArrowClass = "tw-w-6 tw-h-6 hover:tw-text-primary tw-text-secondary tw-cursor-pointer";

        /// <summary>
        /// Each frame has a fixed sequence number. Blazor's diff matches frames across renders by
        /// these numbers, so the Loading branches use distinct values (24 and 25) and should not be
        /// renumbered.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-flex tw-flex-col tw-rounded-lg tw-font-Poppins tw-h-full tw-bg-background tw-bg-opacity-50 tw-rounded-lg tw-border tw-p-2 tw-items-center tw-justify-center tw-space-y-3 tw-flex-1");

            // Position counter
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "tw-text-xs tw-text-center tw-text-gray-500 tw-italic tw-w-full  tw-font-medium");
            // Renders as "position of total", for example "3 of 10". When the list is null,
            // totalCount is null and nothing is written for the total.
            builder.AddContent(4, SkipAmount);
            builder.AddContent(5, " of ");
            int? totalCount = PromptRecommendations?.PromptSampleList?.Count();
            builder.AddContent(6, totalCount);
            builder.CloseElement();
            builder.AddMarkupContent(7, "\r\n\r\n    ");

            // Prompt navigation
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "tw-flex tw-space-x-3 tw-text-secondary tw-flex-1 tw-items-center tw-justify-center tw-w-full");
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "tw-flex tw-items-center tw-justify-between tw-w-full");

            builder.OpenElement(12, "svg");
            // The left arrow steps back through ViewPrevious, and the right arrow steps forward
            // through ViewNext. They are styled the same and differ only in their path and
            // handler.
            builder.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ViewPrevious));
            builder.AddAttribute(14, "xmlns", "http://www.w3.org/2000/svg");
            builder.AddAttribute(15, "fill", "none");
            builder.AddAttribute(16, "viewBox", "0 0 24 24");
            builder.AddAttribute(17, "stroke-width", "2");
            builder.AddAttribute(18, "stroke", "currentColor");
            builder.AddAttribute(19, "class", ArrowClass);
            builder.AddMarkupContent(20, "<path stroke-linecap=\"round\" stroke-linejoin=\"round\" d=\"M15.75 19.5L8.25 12l7.5-7.5\"></path>");
            builder.CloseElement();
            builder.AddMarkupContent(21, "\r\n\r\n            ");

            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "tw-flex-1 tw-font-medium tw-text-center tw-text-sm tw-italic tw-p-0.5");
            // While Loading is set, a spinner replaces the prompt text; it stays until the
            // samples-added event clears the flag.
            if (Loading)
            {
                builder.AddMarkupContent(25, "<div class=\"tw-w-full tw-h-full tw-flex tw-items-center tw-justify-center tw-space-x-3\"><svg xmlns=\"http://www.w3.org/2000/svg\" class=\"tw-w-4 tw-h-4 tw-animate-spin tw-text-secondary\" fill=\"currentColor\" viewBox=\"0 0 24 24\"><path d=\"M13.75 22c0 .966-.783 1.75-1.75 1.75s-1.750-.784-1.75-1.75.783-1.75 1.75-1.75 1.75.784 1.75 1.75zm-1.75-22c-1.104 0-2 .896-2 2s.896 2 2 2 2-.896 2-2-.896-2-2-2zm10 10.75c.689 0 1.249.561 1.249 1.250 0 .69-.56 1.25-1.249 1.25-.69 0-1.249-.559-1.249-1.25 0-.689.559-1.25 1.249-1.25zm-22 1.25c0 1.105.896 2 2 2s2-.895 2-2c0-1.104-.896-2-2-2s-2 .896-2 2zm19-8c.551 0 1 .449 1 1 0 .553-.449 1.002-1 1-.551 0-1-.447-1-.998 0-.553.449-1.002 1-1.002zm0 13.5c.828 0 1.5.672 1.5 1.5s-.672 1.501-1.502 1.5c-.826 0-1.498-.671-1.498-1.499 0-.829.672-1.501 1.5-1.501zm-14-14.5c1.104 0 2 .896 2 2s-.896 2-2.001 2c-1.103 0-1.999-.895-1.999-2s.896-2 2-2zm0 14c1.104 0 2 .896 2 2s-.896 2-2.001 2c-1.103 0-1.999-.895-1.999-2s.896-2 2-2z\"></path></svg></div>");
            }
            else
            {
                // CurrentPrompt may be null before any prompt is found, which renders an empty
                // area.
                builder.AddContent(24, CurrentPrompt);
            }
            builder.CloseElement();
            builder.AddMarkupContent(26, "\r\n            ");

            builder.OpenElement(27, "svg");
            builder.AddAttribute(28, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ViewNext));
            builder.AddAttribute(29, "xmlns", "http://www.w3.org/2000/svg");
            builder.AddAttribute(30, "fill", "none");
            builder.AddAttribute(31, "viewBox", "0 0 24 24");
            builder.AddAttribute(32, "stroke-width", "2");
            builder.AddAttribute(33, "stroke", "currentColor");
            builder.AddAttribute(34, "class", ArrowClass);
            builder.AddMarkupContent(35, "<path stroke-linecap=\"round\" stroke-linejoin=\"round\" d=\"M8.25 4.5l7.5 7.5-7.5 7.5\"></path>");
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(36, "\r\n    ");

            // Actions
            builder.OpenElement(37, "div");
            builder.AddAttribute(38, "class", "tw-flex tw-items-center tw-justify-center tw-space-x-3 tw-w-full");
            // An invisible copy of the Show More control without a click handler sits on the left.
            // It takes up the same space as the clickable one on the right, keeping the centre
            // buttons centred.
            if (ShowLoadMoreMessage)
            {
                builder.OpenElement(39, "div");
                builder.AddAttribute(40, "class", "tw-invisible " + LoadMoreClass);
                builder.AddMarkupContent(41, EyeIconMarkup);
                builder.OpenElement(42, "div");
                // Both Show More copies use the same localized caption.
                builder.AddContent(43, L["ChatBot.Recommendations.ShowMore"].Value);
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.OpenElement(44, "div");
            builder.AddAttribute(45, "class", "tw-flex tw-items-center tw-justify-center tw-space-x-4 tw-flex-1");
            builder.OpenElement(46, "button");
            // Try It forwards CurrentPrompt to the parent through HandleUseQuery.
            builder.AddAttribute(47, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleUseQuery));
            builder.AddAttribute(48, "class", "tw-bg-primary tw-px-7 tw-py-0.5 tw-text-sm tw-text-white tw-text-xs tw-rounded-full tw-border tw-border-primary");
            builder.AddContent(49, L["ChatBot.Recommendations.TryIt"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(50, "\r\n            ");
            builder.OpenElement(51, "a");
            builder.AddAttribute(52, "href", "https://docs.example/ai-chatbot/");
            // The link opens in a new browser tab.
            builder.AddAttribute(53, "target", "_blank");
            builder.AddAttribute(54, "class", "tw-bg-background tw-rounded-full tw-text-sm tw-cursor-pointer tw-px-3 tw-py-0.5 tw-text-xs tw-text-center tw-text-primary tw-border tw-border-primary");
            builder.AddContent(55, L["ChatBot.Recommendations.LearnMore"].Value);
            builder.CloseElement();
            builder.CloseElement();

            // This is the clickable Show More control; it is rendered only after ViewNext reaches
            // the last prompt while a case view is set.
            if (ShowLoadMoreMessage)
            {
                builder.OpenElement(56, "div");
                builder.AddAttribute(57, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadMore));
                builder.AddAttribute(58, "class", LoadMoreClass);
                builder.AddMarkupContent(59, EyeIconMarkup);
                builder.OpenElement(60, "div");
                builder.AddContent(61, L["ChatBot.Recommendations.ShowMore"].Value);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.CloseElement();
        }

        #endregion

        #region Navigation State

        /// <summary>
        /// A 1-based index into PromptSampleList that starts at the first prompt. ViewPrevious,
        /// ViewNext and SetPrompt keep it within 1 to Count. It is public and settable, so an
        /// outside value is used as is by SetPrompt and the counter.
        /// </summary>
        public int SkipAmount { get; set; } = 1;

        #endregion
    }
}
