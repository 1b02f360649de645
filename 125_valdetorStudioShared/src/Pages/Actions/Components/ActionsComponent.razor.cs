/*
 * Renders the action editor as a Blazor component: a four-tab wizard for general settings, data,
 * steps and triggers, under a localized header, with Cancel and Save buttons in the footer. The
 * whole tree sits inside a cascading value that carries this instance, so descendants can reach
 * the editor. Each tab hosts a child component that receives the same Action parameter, and each
 * child's instance is captured into a public reference property when it renders. The footer
 * buttons do no work of their own: Cancel raises OnClose and Save raises OnSave with Action, which
 * leaves saving and closing to the parent.
 */
using valdetor.AutomatedActions.Models;
using valdetor.Studio.Shared.Pages.Actions.Components.Wizard;
using valdetor.Studio.Shared.Resources;
using valdetor.Super.Components.Button;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using System;

namespace valdetor.Studio.Shared.Pages.Actions.Components
{
    public class ActionsComponent : ComponentBase
    {
        /// <summary>
        /// The icon constants are emitted with AddMarkupContent, so their text goes in as raw HTML
        /// rather than encoded text and must stay well-formed SVG. The header icon carries its own
        /// h-8/w-8 size classes, while the tab icons use h-5/w-5.
        /// </summary>
        private const string HeaderIconMarkup = "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"24\" height=\"24\" viewBox=\"0 0 24 24\" class=\"tw-object-contain tw-h-8 tw-w-8 tw-fill-current\"><path d=\"M12 18l1.291-4h-4.291l6.584-7-1.375 4h3.791l-6 7zm1.5-16c-5.288 0-9.649 3.914-10.377 9h-3.123l4 5.917 4-5.917h-2.847c.711-3.972 4.174-7 8.347-7 4.687 0 8.5 3.813 8.5 8.5s-3.813 8.5-8.5 8.5c-3.015 0-5.662-1.583-7.171-3.957l-1.2 1.775c1.916 2.536 4.948 4.182 8.371 4.182 5.797 0 10.5-4.702 10.5-10.5s-4.703-10.5-10.5-10.5z\"></path></svg>\r\n                ";

        private const string GeneralIconMarkup = "<svg class=\"tw-w-5 tw-h-5 tw-fill-current\" xmlns=\"http://www.w3.org/2000/svg\" width=\"24\" height=\"24\" viewBox=\"0 0 24 24\"><path d=\"M12 2c5.514 0 10 4.486 10 10s-4.486 10-10 10-10-4.486-10-10 4.486-10 10-10zm0-2c-6.627 0-12 5.373-12 12s5.373 12 12 12 12-5.373 12-12-5.373-12-12-12zm-2.033 16.01c.564-1.789 1.632-3.932 1.821-4.474.273-.787-.211-1.136-1.74.209l-.34-.64c1.744-1.897 5.335-2.326 4.113.613-.763 1.835-1.309 3.074-1.621 4.03-.455 1.393.694.828 1.819-.211.153.25.203.331.356.619-2.498 2.378-5.271 2.588-4.408-.146zm4.742-8.169c-.532.453-1.32.443-1.761-.022-.441-.465-.367-1.208.164-1.661.532-.453 1.32-.442 1.761.022.439.466.367 1.209-.164 1.661z\"></path></svg>";

        private const string DataIconMarkup = "<svg class=\"tw-w-5 tw-h-5 tw-fill-current\" xmlns=\"http://www.w3.org/2000/svg\" width=\"24\" height=\"24\" viewBox=\"0 0 24 24\"><path d=\"M21.312 12.644c-.972-1.189-3.646-4.212-4.597-5.284l-1.784 1.018 4.657 5.35c.623.692.459 1.704-.376 2.239-.773.497-5.341 3.376-6.386 4.035-.074-.721-.358-1.391-.826-1.948-.469-.557-6.115-7.376-7.523-9.178-.469-.601-.575-1.246-.295-1.817.268-.549.842-.918 1.43-.918.919 0 1.408.655 1.549 1.215.16.641-.035 1.231-.623 1.685l1.329 1.624 7.796-4.446c1.422-1.051 1.822-2.991.93-4.513-.618-1.053-1.759-1.706-2.978-1.706-1.188 0-.793-.016-9.565 4.475-1.234.591-2.05 1.787-2.05 3.202 0 .87.308 1.756.889 2.487 1.427 1.794 7.561 9.185 7.616 9.257.371.493.427 1.119.15 1.673-.277.555-.812.886-1.429.886-.919 0-1.408-.655-1.549-1.216-.156-.629.012-1.208.604-1.654l-1.277-1.545c-.822.665-1.277 1.496-1.377 2.442-.232 2.205 1.525 3.993 3.613 3.993.596 0 1.311-.177 1.841-.51l9.427-5.946c.957-.664 1.492-1.781 1.492-2.897 0-.744-.24-1.454-.688-2.003zm-8.292-10.492c.188-.087.398-.134.609-.134.532 0 .997.281 1.243.752.312.596.226 1.469-.548 1.912l-5.097 2.888c-.051-1.089-.579-2.081-1.455-2.732l5.248-2.686zm-2.374 12.265l.991-2.691.813 1.017-.445 1.433 1.782.238.812 1.015-3.399-.321-.554-.691zm5.481-3.076l.552.691-.99 2.691-.812-1.015.44-1.438-1.778-.232-.812-1.016 3.4.319z\"></path></svg>";

        private const string StepsIconMarkup = "<svg class=\"tw-w-5 tw-h-5 tw-fill-current\" viewBox=\"0 0 24 24\" xmlns=\"http://www.w3.org/2000/svg\" fill-rule=\"evenodd\" clip-rule=\"evenodd\"><path d=\"M5.829 6c-.412 1.165-1.524 2-2.829 2-1.656 0-3-1.344-3-3s1.344-3 3-3c1.305 0 2.417.835 2.829 2h13.671c2.484 0 4.5 2.016 4.5 4.5s-2.016 4.5-4.5 4.5h-4.671c-.412 1.165-1.524 2-2.829 2-1.305 0-2.417-.835-2.829-2h-4.671c-1.38 0-2.5 1.12-2.5 2.5s1.12 2.5 2.5 2.5h13.671c.412-1.165 1.524-2 2.829-2 1.656 0 3 1.344 3 3s-1.344 3-3 3c-1.305 0-2.417-.835-2.829-2h-13.671c-2.484 0-4.5-2.016-4.5-4.5s2.016-4.5 4.5-4.5h4.671c.412-1.165 1.524-2 2.829-2 1.305 0 2.417.835 2.829 2h4.671c1.38 0 2.5-1.12 2.5-2.5s-1.12-2.5-2.5-2.5h-13.671zm6.171 5c.552 0 1 .448 1 1s-.448 1-1 1-1-.448-1-1 .448-1 1-1z\"></path></svg>";

        private const string TriggerIconMarkup = "<svg xmlns=\"http://www.w3.org/2000/svg\" class=\"tw-w-5 tw-h-5 tw-fill-current\" width=\"24\" height=\"24\" viewBox=\"0 0 24 24\"><path d=\"M8 24l3-9h-9l14-15-3 9h9l-14 15z\"></path></svg>";

        /// <summary>
        /// A whitespace text node placed between sibling wizard items, so the rendered markup has
        /// the same spacing between tabs.
        /// </summary>
        private const string TabSpacing = "\r\n            ";

        /// <summary>
        /// Supplies every visible string: the header title, the four tab names and both button
        /// labels, looked up by key on each render.
        /// </summary>
        [Inject]
        public required IStringLocalizer<SharedResources> L { get; set; }

        /// <summary>
        /// The same Action value is passed to each of the four tab components and is the argument
        /// sent out through OnSave.
        /// </summary>
        [Parameter]
        public GetActionDto Action { get; set; }

        /// <summary>
        /// Raised by the Cancel button. This component keeps no dirty flag and does no rollback, so
        /// what closing means is up to the parent.
        /// </summary>
        [Parameter]
        public EventCallback OnClose { get; set; }

        [Parameter]
        public bool EditMode { get; set; } = false;
        /// <summary>
        /// Called when the user clicks the save button.
        /// </summary>
        [Parameter]
        public EventCallback<GetActionDto> OnSave { get; set; }

        [Parameter]
        public EventCallback<GetActionDto> OnDelete { get; set; }

        public TabbedWizardItem SelectedTab { get; set; }

        /// <summary>
        /// The reference properties are filled by AddComponentReferenceCapture once the matching
        /// child has rendered. They are null before that, and they point to the new instance if the
        /// framework recreates the child.
        /// </summary>
        public ActionsGeneralComponent ActionsGeneralComponentRef { get; set; }

        public ActionsDataComponent ActionsDataComponentRef { get; set; }

        public ActionsStepsComponent ActionsStepComponentRef { get; set; }

        public ActionsTriggerComponent ActionsTriggerComponentRef { get; set; }

        /// <summary>
        /// Builds the tree by hand with RenderTreeBuilder. The integer passed to each call is a
        /// sequence number that Blazor's diff uses to match frames between renders, so each one
        /// must stay fixed for its place in the code. When editing, keep the existing numbers and
        /// give new frames unused ones rather than renumbering.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Any descendant that declares a cascading parameter of type ActionsComponent receives
            // this instance, and through it the captured tab references.
            builder.OpenComponent<CascadingValue<ActionsComponent>>(0);
            builder.AddComponentParameter(1, "Value", this);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(cascadeBuilder =>
            {
                // The wizard is given three fragments: HeaderContent for the title bar, Content
                // for the tab items and FooterContent for the buttons.
                cascadeBuilder.OpenComponent<TabbedWizard>(3);
                cascadeBuilder.AddAttribute(4, "HeaderContent", (RenderFragment)(headerBuilder =>
                {
                    headerBuilder.OpenElement(5, "div");
                    headerBuilder.AddAttribute(6, "class", "tw-text-4xl tw-font-black tw-text-white tw-p-8 tw-flex tw-items-center tw-space-x-3");
                    // The icon is inserted as raw markup, while the title below uses AddContent,
                    // which HTML-encodes the localized text.
                    headerBuilder.AddMarkupContent(7, HeaderIconMarkup);
                    headerBuilder.OpenElement(8, "div");
                    headerBuilder.AddContent(9, L["Nav.Actions"].Value);
                    headerBuilder.CloseElement();
                    headerBuilder.CloseElement();
                }));
                cascadeBuilder.AddAttribute(10, "Content", (RenderFragment)(tabsBuilder =>
                {
                    tabsBuilder.OpenComponent<TabbedWizardItem>(11);
                    // Only the General item is given Selected = true; the other three items leave
                    // it unset, so General is the one marked selected when the wizard first
                    // builds.
                    tabsBuilder.AddComponentParameter(12, "Selected", true);
                    tabsBuilder.AddComponentParameter(13, "DisplayName", L["Actions.General"].Value);
                    tabsBuilder.AddAttribute(14, "Content", (RenderFragment)(tabBuilder =>
                    {
                        // Every tab repeats this pattern: open the child component, pass it
                        // Action, and capture its instance into the matching reference property.
                        tabBuilder.OpenComponent<ActionsGeneralComponent>(15);
                        tabBuilder.AddComponentParameter(16, "Action", Action);
                        // The captured object is cast to the component type opened at sequence 15
                        // and stored for later access by the parent or by cascading descendants.
                        tabBuilder.AddComponentReferenceCapture(17, component => ActionsGeneralComponentRef = (ActionsGeneralComponent)component);
                        tabBuilder.CloseComponent();
                    }));
                    tabsBuilder.AddAttribute(18, "IconContent", (RenderFragment)(iconBuilder => iconBuilder.AddMarkupContent(19, GeneralIconMarkup)));
                    tabsBuilder.CloseComponent();
                    tabsBuilder.AddMarkupContent(20, TabSpacing);

                    // The Data tab follows the same pattern, with its reference stored in
                    // ActionsDataComponentRef.
                    tabsBuilder.OpenComponent<TabbedWizardItem>(21);
                    tabsBuilder.AddComponentParameter(22, "DisplayName", L["Actions.Data"].Value);
                    tabsBuilder.AddAttribute(23, "Content", (RenderFragment)(tabBuilder =>
                    {
                        tabBuilder.OpenComponent<ActionsDataComponent>(24);
                        tabBuilder.AddComponentParameter(25, "Action", Action);
                        tabBuilder.AddComponentReferenceCapture(26, component => ActionsDataComponentRef = (ActionsDataComponent)component);
                        tabBuilder.CloseComponent();
                    }));
                    tabsBuilder.AddAttribute(27, "IconContent", (RenderFragment)(iconBuilder => iconBuilder.AddMarkupContent(28, DataIconMarkup)));
                    tabsBuilder.CloseComponent();
                    tabsBuilder.AddMarkupContent(29, TabSpacing);

                    // In the Steps tab the captured instance goes into ActionsStepComponentRef.
                    tabsBuilder.OpenComponent<TabbedWizardItem>(30);
                    tabsBuilder.AddComponentParameter(31, "DisplayName", L["Actions.ActionSteps"].Value);
                    tabsBuilder.AddAttribute(32, "Content", (RenderFragment)(tabBuilder =>
                    {
                        tabBuilder.OpenComponent<ActionsStepsComponent>(33);
                        tabBuilder.AddComponentParameter(34, "Action", Action);
                        tabBuilder.AddComponentReferenceCapture(35, component => ActionsStepComponentRef = (ActionsStepsComponent)component);
                        tabBuilder.CloseComponent();
                    }));
                    tabsBuilder.AddAttribute(36, "IconContent", (RenderFragment)(iconBuilder => iconBuilder.AddMarkupContent(37, StepsIconMarkup)));
                    tabsBuilder.CloseComponent();
                    tabsBuilder.AddMarkupContent(38, TabSpacing);

                    // The Triggers tab is the last item, so no spacing node follows it.
                    tabsBuilder.OpenComponent<TabbedWizardItem>(39);
                    tabsBuilder.AddComponentParameter(40, "DisplayName", L["Actions.Triggers"].Value);
                    tabsBuilder.AddAttribute(41, "Content", (RenderFragment)(tabBuilder =>
                    {
                        tabBuilder.OpenComponent<ActionsTriggerComponent>(42);
                        tabBuilder.AddComponentParameter(43, "Action", Action);
                        tabBuilder.AddComponentReferenceCapture(44, component => ActionsTriggerComponentRef = (ActionsTriggerComponent)component);
                        tabBuilder.CloseComponent();
                    }));
                    tabsBuilder.AddAttribute(45, "IconContent", (RenderFragment)(iconBuilder => iconBuilder.AddMarkupContent(46, TriggerIconMarkup)));
                    tabsBuilder.CloseComponent();
                }));
                // The footer row is right-aligned through justify-end, with Cancel placed before
                // Save in DOM order.
                cascadeBuilder.AddAttribute(47, "FooterContent", (RenderFragment)(footerBuilder =>
                {
                    footerBuilder.OpenElement(48, "div");
                    footerBuilder.AddAttribute(49, "class", "tw-py-4 tw-px-8 tw-w-full tw-flex tw-space-x-8 tw-items-center tw-justify-end");

                    footerBuilder.OpenComponent<SuperButton>(50);
                    footerBuilder.AddComponentParameter(51, "ButtonSize", ButtonSize.Medium);
                    // Creating the callback with this as receiver makes Blazor re-render this
                    // component after the handler finishes. The MouseEventArgs are ignored, and if
                    // the parent bound no OnClose handler, InvokeAsync completes without doing
                    // anything.
                    footerBuilder.AddComponentParameter(52, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await OnClose.InvokeAsync()));
                    footerBuilder.AddComponentParameter(53, "ButtonStyle", ButtonStyle.Outline);
                    // The outline style and danger color set Cancel apart from Save, which keeps
                    // the button's default style and color.
                    footerBuilder.AddComponentParameter(54, "ButtonClassColor", "danger");
                    footerBuilder.AddAttribute(55, "ChildContent", (RenderFragment)(buttonBuilder => buttonBuilder.AddContent(56, L["Action.Cancel"].Value)));
                    footerBuilder.CloseComponent();
                    footerBuilder.AddMarkupContent(57, "\r\n                ");

                    footerBuilder.OpenComponent<SuperButton>(58);
                    footerBuilder.AddComponentParameter(59, "ButtonSize", ButtonSize.Medium);
                    // Save forwards Action to OnSave as it stands, without validating it or
                    // reading the tab references, so any checks or saving happen in the parent's
                    // handler.
                    footerBuilder.AddComponentParameter(60, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await OnSave.InvokeAsync(Action)));
                    footerBuilder.AddAttribute(61, "ChildContent", (RenderFragment)(buttonBuilder => buttonBuilder.AddContent(62, L["Action.Save"].Value)));
                    footerBuilder.CloseComponent();

                    footerBuilder.CloseElement();
                }));
                cascadeBuilder.CloseComponent();
            }));
            // Every Open call above is matched by a Close call in the same fragment; adding an
            // element or component without its matching Close leaves the frame tree unbalanced.
            builder.CloseComponent();
        }
    }
}
