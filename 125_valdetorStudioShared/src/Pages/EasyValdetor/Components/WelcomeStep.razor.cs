/*
 * Renders the first screen of the guided setup wizard as a hand-built Blazor render tree: a
 * header, an optional list of resumable sessions, a four-card feature summary, an info note and a
 * start button. The parent supplies ExistingSessions and two callbacks. Clicking a session card
 * raises OnResumeSession with that session's DatasetId, and the start button raises OnGetStarted,
 * so the component keeps no state of its own between renders. Whether any sessions exist is worked
 * out once per render, and that one value switches the session block, the feature grid's text size
 * and the start button's label. Relative and tenant-formatted dates come from FormatDate, and
 * badge colours come from GetStatusClass.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using valdetor.Shared.Helpers;
using valdetor.Studio.Shared.Resources;
using valdetor.Studio.Shared.Services;
using valdetor.Super.Components.Button;

namespace valdetor.Studio.Shared.Pages.EasyValdetor.Components
{
    public class WelcomeStep : ComponentBase
    {
        /// <summary>
        /// Cascaded from an ancestor rather than passed in directly. Only FormatDate reads it, to
        /// find the current tenant. It may be null, in which case older dates fall back to en-US
        /// formatting.
        /// </summary>
        [CascadingParameter]
        public ValdetorApplicationState ApplicationState { get; set; }

        /// <summary>
        /// Supplies every visible label. For keys given extra arguments, such as the steps-complete
        /// line, the localizer fills the string's placeholders with those values in order.
        /// </summary>
        [Inject]
        private IStringLocalizer<SharedResources> L { get; set; }

        [Parameter]
        public EventCallback OnGetStarted { get; set; }

        /// <summary>
        /// Receives the DatasetId of the clicked session card. That Guid is the only thing passed
        /// back to the parent.
        /// </summary>
        [Parameter]
        public EventCallback<Guid> OnResumeSession { get; set; }

        /// <summary>
        /// Sessions offered for resuming; a null list and an empty list both hide the resume
        /// section. Each entry's CompletedSteps and TotalSteps feed both the progress text and the
        /// width of the progress bar.
        /// </summary>
        [Parameter]
        public List<EasyValdetorSessionInfo> ExistingSessions { get; set; }

        /// <summary>
        /// Sequence numbers are fixed literals so Blazor's diff can match each node across renders.
        /// Nodes built inside the session loop reuse the same numbers on every iteration, and the
        /// diff treats them as repeated siblings built from one template.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // This is a null-conditional comparison. A null list gives null > 0, which is false,
            // so null and empty are handled alike.
            var hasSessions = ExistingSessions?.Count > 0;

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-h-full tw-flex tw-flex-col tw-items-center tw-justify-center tw-font-Poppins tw-text-center tw-max-w-3xl tw-mx-auto tw-overflow-y-auto tw-py-6");

            // Header
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "tw-mb-6");
            builder.AddMarkupContent(4, "<div class=\"tw-w-20 tw-h-20 tw-mx-auto tw-mb-4 tw-rounded-full tw-bg-primary/10 tw-flex tw-items-center tw-justify-center\"><i class=\"fas fa-magic tw-text-3xl tw-text-primary\"></i></div>\r\n        ");
            builder.OpenElement(5, "h1");
            builder.AddAttribute(6, "class", "tw-text-3xl tw-font-bold tw-text-headertext tw-mb-3");
            builder.AddContent(7, L["EasyValdetor.Welcome.Title"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(8, "\r\n        ");
            builder.OpenElement(9, "p");
            builder.AddAttribute(10, "class", "tw-text-bodytext tw-max-w-xl tw-mx-auto");
            builder.AddContent(11, L["EasyValdetor.Welcome.Subtitle"].Value);
            builder.CloseElement();
            builder.CloseElement();

            // Existing sessions
            if (hasSessions)
            {
                // The resume section is rendered only when at least one session exists. It ends
                // with an "or" divider that leads to the new-setup button further down.
                builder.OpenElement(12, "div");
                builder.AddAttribute(13, "class", "tw-w-full tw-mb-6");
                builder.OpenElement(14, "h2");
                builder.AddAttribute(15, "class", "tw-text-lg tw-font-semibold tw-text-headertext tw-mb-3 tw-text-left");
                builder.AddContent(16, L["EasyValdetor.Welcome.ContinueWhereYouLeftOff"].Value);
                builder.CloseElement();
                builder.AddMarkupContent(17, "\r\n            ");
                builder.OpenElement(18, "div");
                builder.AddAttribute(19, "class", "tw-space-y-2");

                // Each iteration captures its own session variable, so every card's click handler
                // resumes the session that card shows rather than the last one in the list.
                foreach (var session in ExistingSessions)
                {
                    builder.OpenElement(20, "div");
                    builder.AddAttribute(21, "class", "tw-p-4 tw-rounded-lg tw-border tw-border-containerwrapper tw-bg-containerwrapper-alternate tw-text-left tw-cursor-pointer hover:tw-border-primary hover:tw-bg-primary/5 tw-transition-colors");
                    // The lambda wraps HandleResumeSession so the Guid is bound at render time.
                    // Creating the callback with this as receiver makes Blazor re-render this
                    // component after the handler finishes.
                    builder.AddAttribute(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => HandleResumeSession(session.DatasetId)));

                    builder.OpenElement(23, "div");
                    builder.AddAttribute(24, "class", "tw-flex tw-items-center tw-justify-between");

                    builder.OpenElement(25, "div");
                    builder.AddAttribute(26, "class", "tw-flex tw-items-center tw-space-x-3");
                    builder.AddMarkupContent(27, "<div class=\"tw-w-10 tw-h-10 tw-rounded-full tw-bg-primary/10 tw-flex tw-items-center tw-justify-center tw-flex-shrink-0\"><i class=\"fas fa-database tw-text-primary\"></i></div>\r\n                                ");
                    builder.OpenElement(28, "div");
                    builder.OpenElement(29, "h3");
                    builder.AddAttribute(30, "class", "tw-font-semibold tw-text-headertext");
                    builder.AddContent(31, session.DatasetName);
                    builder.CloseElement();
                    builder.AddMarkupContent(32, "\r\n                                    ");
                    builder.OpenElement(33, "div");
                    builder.AddAttribute(34, "class", "tw-flex tw-items-center tw-space-x-4 tw-text-sm tw-text-bodytext");
                    builder.OpenElement(35, "span");
                    // The localized line is filled with CompletedSteps and TotalSteps as its two
                    // format arguments, for example 3 and 7.
                    builder.AddContent(36, L["EasyValdetor.Welcome.StepsComplete", session.CompletedSteps, session.TotalSteps].Value);
                    builder.CloseElement();
                    builder.AddMarkupContent(37, "\r\n                                        ");
                    builder.OpenElement(38, "span");
                    builder.AddAttribute(39, "class", "tw-text-xs");
                    // DateModified is used when set, otherwise DateCreated, so a session that was
                    // never edited still shows an age.
                    builder.AddContent(40, FormatDate(session.DateModified ?? session.DateCreated));
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.AddMarkupContent(41, "\r\n                            ");
                    builder.OpenElement(42, "div");
                    builder.AddAttribute(43, "class", "tw-flex tw-items-center tw-space-x-2");
                    builder.OpenElement(44, "span");
                    // The badge colour depends on the exact status text. The text itself is shown
                    // as stored, without localization.
                    builder.AddAttribute(45, "class", "tw-text-xs tw-px-2 tw-py-1 tw-rounded-full " + GetStatusClass(session.Status));
                    builder.AddContent(46, session.Status);
                    builder.CloseElement();
                    builder.AddMarkupContent(47, "\r\n                                <i class=\"fas fa-arrow-right tw-text-primary\"></i>");
                    builder.CloseElement();
                    builder.CloseElement();

                    // Progress bar
                    builder.AddMarkupContent(48, "\r\n                        \r\n                        ");
                    builder.OpenElement(49, "div");
                    builder.AddAttribute(50, "class", "tw-mt-3 tw-h-1.5 tw-bg-gray-200 tw-rounded-full tw-overflow-hidden");
                    builder.OpenElement(51, "div");
                    builder.AddAttribute(52, "class", "tw-h-full tw-bg-primary tw-rounded-full tw-transition-all");
                    // The width uses integer arithmetic, and multiplying before dividing keeps
                    // precision. For example, 3 of 7 steps gives 300 / 7 = 42, so the bar is 42%
                    // wide, and a finished session gives exactly 100%.
                    builder.AddAttribute(53, "style", "width: " + (session.CompletedSteps * 100 / session.TotalSteps).ToString() + "%");
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.CloseElement();
                }

                // These two calls close the session list and then the resume section, matching the
                // two elements opened before the loop.
                builder.CloseElement();
                builder.CloseElement();

                // The divider between resuming and starting fresh is shown only when there is
                // something to choose between.
                builder.OpenElement(54, "div");
                builder.AddAttribute(55, "class", "tw-w-full tw-flex tw-items-center tw-gap-4 tw-mb-6");
                builder.AddMarkupContent(56, "<div class=\"tw-flex-1 tw-h-px tw-bg-containerwrapper\"></div>\r\n            ");
                builder.OpenElement(57, "span");
                builder.AddAttribute(58, "class", "tw-text-sm tw-text-bodytext");
                builder.AddContent(59, L["EasyValdetor.Welcome.Or"].Value);
                builder.CloseElement();
                builder.AddMarkupContent(60, "\r\n            <div class=\"tw-flex-1 tw-h-px tw-bg-containerwrapper\"></div>");
                builder.CloseElement();
            }

            // Feature overview
            builder.OpenElement(61, "div");
            // When sessions are shown, the grid's text is made smaller to leave room for them.
            // Without sessions the appended string is empty, and the class list simply ends with a
            // space.
            builder.AddAttribute(62, "class", "tw-w-full tw-grid tw-grid-cols-2 tw-gap-3 tw-mb-6 " + (hasSessions ? "tw-text-sm" : ""));

            // Four static cards follow. They are identical apart from icon colour and their
            // localized title and description keys, and each card uses its own unique sequence
            // numbers.
            builder.OpenElement(63, "div");
            builder.AddAttribute(64, "class", "tw-p-3 tw-rounded-lg tw-border tw-border-containerwrapper tw-bg-containerwrapper-alternate tw-text-left");
            builder.OpenElement(65, "div");
            builder.AddAttribute(66, "class", "tw-flex tw-items-start tw-space-x-2");
            builder.AddMarkupContent(67, "<div class=\"tw-w-8 tw-h-8 tw-rounded-full tw-bg-green-100 tw-flex tw-items-center tw-justify-center tw-flex-shrink-0\"><i class=\"fas fa-dollar-sign tw-text-green-600 tw-text-sm\"></i></div>\r\n                ");
            builder.OpenElement(68, "div");
            builder.OpenElement(69, "h3");
            builder.AddAttribute(70, "class", "tw-font-semibold tw-text-headertext tw-text-sm");
            builder.AddContent(71, L["EasyValdetor.Steps.ActivityCosts"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(72, "\r\n                    ");
            builder.OpenElement(73, "p");
            builder.AddAttribute(74, "class", "tw-text-xs tw-text-bodytext");
            builder.AddContent(75, L["EasyValdetor.Welcome.CalculateProcessCosts"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(76, "\r\n\r\n        ");
            builder.OpenElement(77, "div");
            builder.AddAttribute(78, "class", "tw-p-3 tw-rounded-lg tw-border tw-border-containerwrapper tw-bg-containerwrapper-alternate tw-text-left");
            builder.OpenElement(79, "div");
            builder.AddAttribute(80, "class", "tw-flex tw-items-start tw-space-x-2");
            builder.AddMarkupContent(81, "<div class=\"tw-w-8 tw-h-8 tw-rounded-full tw-bg-blue-100 tw-flex tw-items-center tw-justify-center tw-flex-shrink-0\"><i class=\"fas fa-clock tw-text-blue-600 tw-text-sm\"></i></div>\r\n                ");
            builder.OpenElement(82, "div");
            builder.OpenElement(83, "h3");
            builder.AddAttribute(84, "class", "tw-font-semibold tw-text-headertext tw-text-sm");
            builder.AddContent(85, L["EasyValdetor.Steps.Performance"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(86, "\r\n                    ");
            builder.OpenElement(87, "p");
            builder.AddAttribute(88, "class", "tw-text-xs tw-text-bodytext");
            builder.AddContent(89, L["EasyValdetor.Welcome.SetTimeThresholds"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(90, "\r\n\r\n        ");
            builder.OpenElement(91, "div");
            builder.AddAttribute(92, "class", "tw-p-3 tw-rounded-lg tw-border tw-border-containerwrapper tw-bg-containerwrapper-alternate tw-text-left");
            builder.OpenElement(93, "div");
            builder.AddAttribute(94, "class", "tw-flex tw-items-start tw-space-x-2");
            builder.AddMarkupContent(95, "<div class=\"tw-w-8 tw-h-8 tw-rounded-full tw-bg-purple-100 tw-flex tw-items-center tw-justify-center tw-flex-shrink-0\"><i class=\"fas fa-check-circle tw-text-purple-600 tw-text-sm\"></i></div>\r\n                ");
            builder.OpenElement(96, "div");
            builder.OpenElement(97, "h3");
            builder.AddAttribute(98, "class", "tw-font-semibold tw-text-headertext tw-text-sm");
            builder.AddContent(99, L["EasyValdetor.Steps.CaseClosure"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(100, "\r\n                    ");
            builder.OpenElement(101, "p");
            builder.AddAttribute(102, "class", "tw-text-xs tw-text-bodytext");
            builder.AddContent(103, L["EasyValdetor.Welcome.DefineCaseCompletion"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(104, "\r\n\r\n        ");
            builder.OpenElement(105, "div");
            builder.AddAttribute(106, "class", "tw-p-3 tw-rounded-lg tw-border tw-border-containerwrapper tw-bg-containerwrapper-alternate tw-text-left");
            builder.OpenElement(107, "div");
            builder.AddAttribute(108, "class", "tw-flex tw-items-start tw-space-x-2");
            builder.AddMarkupContent(109, "<div class=\"tw-w-8 tw-h-8 tw-rounded-full tw-bg-orange-100 tw-flex tw-items-center tw-justify-center tw-flex-shrink-0\"><i class=\"fas fa-clipboard-check tw-text-orange-600 tw-text-sm\"></i></div>\r\n                ");
            builder.OpenElement(110, "div");
            builder.OpenElement(111, "h3");
            builder.AddAttribute(112, "class", "tw-font-semibold tw-text-headertext tw-text-sm");
            builder.AddContent(113, L["EasyValdetor.Steps.Conformance"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(114, "\r\n                    ");
            builder.OpenElement(115, "p");
            builder.AddAttribute(116, "class", "tw-text-xs tw-text-bodytext");
            builder.AddContent(117, L["EasyValdetor.Welcome.CreateComplianceRules"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();

            // Skip info
            builder.AddMarkupContent(118, "\r\n\r\n    \r\n    ");
            // The note about skipping steps is rendered whether or not sessions exist.
            builder.OpenElement(119, "div");
            builder.AddAttribute(120, "class", "tw-mb-6 tw-p-3 tw-rounded-lg tw-bg-primary/5 tw-border tw-border-primary/20");
            builder.OpenElement(121, "div");
            builder.AddAttribute(122, "class", "tw-flex tw-items-center tw-justify-center tw-space-x-2 tw-text-primary");
            builder.AddMarkupContent(123, "<i class=\"fas fa-info-circle\"></i>\r\n            ");
            builder.OpenElement(124, "span");
            builder.AddAttribute(125, "class", "tw-text-sm tw-font-medium");
            builder.AddContent(126, L["EasyValdetor.Welcome.SkipInfo"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Start button
            builder.AddMarkupContent(127, "\r\n\r\n    \r\n    ");
            // The start button's click goes through HandleGetStarted to OnGetStarted in both
            // layouts. Only its label changes.
            builder.OpenComponent<SuperButton>(128);
            // The handler is passed to SuperButton as a component parameter named onclick, so
            // SuperButton decides when to raise it.
            builder.AddComponentParameter(129, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(HandleGetStarted)));
            builder.AddComponentParameter(130, "ButtonClassColor", "primary");
            // The button body is a RenderFragment built with its own builder. Its sequence numbers
            // belong to that fragment even though they continue the outer count.
            builder.AddAttribute(131, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenElement(132, "span");
                content.AddAttribute(133, "class", "tw-px-6");
                // When sessions are present, the label offers a new setup as the alternative to
                // resuming. Otherwise it reads as the plain start action.
                content.AddContent(134, hasSessions
                    ? L["EasyValdetor.Welcome.StartNewSetup"].Value
                    : L["EasyValdetor.Welcome.GetStarted"].Value);
                content.CloseElement();
                content.AddMarkupContent(135, "\r\n        <i class=\"fas fa-arrow-right tw-ml-2\"></i>");
            }));
            builder.CloseComponent();

            // This closes the outer container opened at the top. Every OpenElement above is paired
            // with a CloseElement in the same order, which the builder needs to produce a valid
            // tree.
            builder.CloseElement();
        }

        /// <summary>
        /// Forwards the click to the parent. If no handler was bound, InvokeAsync completes without
        /// doing anything.
        /// </summary>
        private async Task HandleGetStarted()
        {
            await OnGetStarted.InvokeAsync();
        }

        /// <summary>
        /// Passes the chosen DatasetId to the parent unchanged.
        /// </summary>
        private async Task HandleResumeSession(Guid datasetId)
        {
            await OnResumeSession.InvokeAsync(datasetId);
        }

        /// <summary>
        /// Turns a timestamp into a short age text: minutes under an hour, hours under a day, days
        /// under a week, each truncated toward zero. For example, 90 minutes is 1.5 hours and shows
        /// as "1h ago", and 6.9 days shows as "6d ago". The age is measured against UtcNow, so the
        /// date is subtracted as if it were UTC.
        /// </summary>
        private string FormatDate(DateTime date)
        {
            var diff = DateTime.UtcNow - date;
            if (diff.TotalMinutes < 60)
                return $"{(int)diff.TotalMinutes}m ago";
            if (diff.TotalHours < 24)
                return $"{(int)diff.TotalHours}h ago";
            if (diff.TotalDays < 7)
                return $"{(int)diff.TotalDays}d ago";

            // Use tenant date format for older dates
            var tenantId = ApplicationState?.GetCurrentTenantId();
            var cultureCode = tenantId.HasValue
                ? GetFormatHelper.GetTenantDateTimeFormatCode(tenantId.Value)
                : "en-US";
            var culture = CultureInfo.GetCultureInfo(cultureCode);
            // The standard "d" format gives the culture's short date pattern, for example
            // month/day/year for en-US.
            return date.ToString("d", culture);
        }

        /// <summary>
        /// Matches the status text exactly and case-sensitively. Any other text, including null or
        /// a different casing of the two known values, gets the yellow badge.
        /// </summary>
        private string GetStatusClass(string status)
        {
            return status switch
            {
                "Complete" => "tw-bg-green-100 tw-text-green-700",
                "Just Started" => "tw-bg-blue-100 tw-text-blue-700",
                _ => "tw-bg-yellow-100 tw-text-yellow-700"
            };
        }
    }
}
