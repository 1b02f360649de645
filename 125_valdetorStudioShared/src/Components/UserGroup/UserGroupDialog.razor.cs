/*
 * Renders a read-only dialog that shows user groups as cards, each with the group name, a badge
 * when it is the default group, and the user name and email of each member. The dialog is a
 * SuperDialog whose Header and Body are passed as render fragments, and closing it is forwarded to
 * the CloseDialog callback. Groups is only read while the tree is built, so the caller owns the
 * list and each re-render shows whatever it holds at that moment.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using valdetor.Studio.Shared.Resources;
using valdetor.Super.Components.Dialog;

namespace valdetor.Studio.Shared.Components.UserGroup;

public class UserGroupDialog : ComponentBase
{
        /// <summary>
        /// Localizer for the dialog title and the default-group badge text.
        /// </summary>
        [Inject]
        public required IStringLocalizer<SharedResources> L { get; set; }

        /// <summary>
        /// Each entry becomes one card in render order; a null list renders an empty grid rather
        /// than failing.
        /// </summary>
        [Parameter]
        public List<UserGroup> Groups { get; set; }


        /// <summary>
        /// Raised with no arguments when the SuperDialog reports that it is closing; hiding the
        /// dialog is left to the parent.
        /// </summary>
        [Parameter]
        public EventCallback CloseDialog { get; set; }

        /// <summary>
        /// Sequence numbers are fixed literals, one per source position, which is what Blazor's
        /// diffing relies on; loop iterations reuse the same numbers for each card and each member
        /// row.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
                builder.OpenComponent<SuperDialog>(0);
                builder.AddComponentParameter(1, "Width", "70%");
                builder.AddComponentParameter(2, "Height", "85%");
                builder.AddComponentParameter(3, "IsDialogShown", true);
                // Wraps the parameterless callback so that the dialog's close event reaches the
                // parent's CloseDialog.
                builder.AddComponentParameter(4, "OnCloseDialog", EventCallback.Factory.Create(this, () => CloseDialog.InvokeAsync(EventCallback.Empty)));
                // The cast turns the lambda into a RenderFragment delegate, because AddAttribute
                // takes an object and cannot infer the delegate type on its own.
                builder.AddAttribute(5, "Header", (RenderFragment)(header =>
                {
                        header.OpenElement(6, "div");
                        header.AddAttribute(7, "class", "tw-font-Poppins tw-font-semibold tw-text-xl");
                        header.AddContent(8, L["UserGroup.Title"].Value);
                        header.CloseElement();
                }));
                // The body nests a padded container, a vertically scrolling area and a grid with
                // one column, or two from the xl breakpoint.
                builder.AddAttribute(9, "Body", (RenderFragment)(body =>
                {
                        body.OpenElement(10, "div");
                        body.AddAttribute(11, "class", "tw-flex tw-flex-col tw-h-full tw-bg-containerwrapper-alternate tw-rounded-lg tw-p-8");
                        body.OpenElement(12, "div");
                        body.AddAttribute(13, "class", "tw-h-full tw-overflow-y-auto");
                        body.OpenElement(14, "div");
                        body.AddAttribute(15, "class", "tw-grid tw-grid-cols-1 xl:tw-grid-cols-2 tw-auto-cols-fr tw-grid-flow-row-dense tw-gap-4 tw-overflow-x-hidden");

                        // With no groups, the three wrapper divs still render and close, leaving
                        // an empty scroll area.
                        if (Groups != null)
                        {
                                foreach (UserGroup group in Groups)
                                {
                                        // Each card has a fixed h-80 height, so a long member list
                                        // scrolls inside its card instead of stretching the grid
                                        // row.
                                        body.OpenElement(16, "div");
                                        body.AddAttribute(17, "class", "tw-flex tw-flex-col tw-h-80 tw-w-full tw-px-4 tw-space-y-2 tw-bg-background tw-rounded-lg");

                                        // Group header
                                        body.OpenElement(18, "div");
                                        body.AddAttribute(19, "class", "tw-flex tw-justify-between tw-border-b tw-border-secondary tw-border-opacity-20 tw-py-3");
                                        body.OpenElement(20, "div");
                                        body.AddAttribute(21, "class", "tw-flex tw-items-center tw-space-x-2");
                                        body.OpenElement(22, "span");
                                        body.AddAttribute(23, "class", "tw-font-Poppins tw-font-semibold tw-text-xl tw-text-secondary");
                                        body.AddContent(24, group.Name);
                                        body.CloseElement();

                                        // Only a group whose DefaultGroup is true gets the badge;
                                        // the name span renders either way.
                                        if (group.DefaultGroup)
                                        {
                                                body.OpenElement(25, "div");
                                                body.AddAttribute(26, "class", "tw-rounded-sm tw-bg-primary tw-text-white tw-text-tiny tw-px-1");
                                                body.AddContent(27, L["UserGroup.Default"].Value);
                                                body.CloseElement();
                                        }

                                        // These close the name and badge row, then the bordered
                                        // header bar, matching the opens at 55 and the line above
                                        // it.
                                        body.CloseElement();
                                        body.CloseElement();

                                        // Group members
                                        body.OpenElement(28, "div");
                                        body.AddAttribute(29, "class", "tw-flex-1 tw-h-full tw-overflow-y-auto");
                                        body.OpenElement(30, "div");
                                        body.AddAttribute(31, "class", "tw-h-full");
                                        body.OpenElement(32, "div");
                                        body.AddAttribute(33, "class", "tw-grid tw-grid-cols-1 lg:tw-grid-cols-2 xl:tw-grid-cols-1 2xl:tw-grid-cols-2 tw-auto-cols-fr tw-grid-flow-row-dense tw-gap-4 tw-overflow-x-hidden");

                                        // When a group has no Users list, the member grid still
                                        // renders, but empty.
                                        if (group?.Users != null)
                                        {
                                                foreach (UserGroupItem user in group.Users)
                                                {
                                                        body.OpenElement(34, "div");
                                                        body.AddAttribute(35, "class", "tw-flex tw-flex-col");
                                                        body.OpenElement(36, "span");
                                                        body.AddAttribute(37, "class", "tw-text-md tw-text-secondary tw-font-Poppins");
                                                        body.AddContent(38, user.UserName);
                                                        body.CloseElement();
                                                        body.OpenElement(39, "span");
                                                        body.AddAttribute(40, "class", "tw-text-sm tw-italic tw-font-light tw-font-Roboto tw-text-secondary");
                                                        body.AddContent(41, user.UserEmail);
                                                        body.CloseElement();
                                                        body.CloseElement();
                                                }
                                        }

                                        // These four closes match, in reverse order, the member
                                        // grid, its h-full wrapper, the scroll area and the card
                                        // itself; any element added above must keep this count
                                        // balanced.
                                        body.CloseElement();
                                        body.CloseElement();
                                        body.CloseElement();
                                        body.CloseElement();
                                }
                        }

                        // These close the card grid, the scroll area and the padded container
                        // opened at the start of the body.
                        body.CloseElement();
                        body.CloseElement();
                        body.CloseElement();
                }));
                builder.CloseComponent();
        }

}
