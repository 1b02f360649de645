/*
 * Blazor dialog for creating or editing a color palette, drawn in code with RenderTreeBuilder
 * instead of Razor markup. On initialization it takes a working copy of the incoming palette, and
 * every later edit goes to that copy. The main dialog lists the copy's swatches. Two flags,
 * ColorPickerVisible and PaletteGeneratorVisible, decide whether a picker dialog or a
 * gradient-generator dialog is also drawn on top of it. The picker edits a detached SuperColor,
 * which AddColor or UpdateColor copies into a list. The generator interpolates between two colors
 * and can replace every color in the palette. Submit checks the name and hands the working copy to
 * OnSubmit, while cancel only raises OnClose.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using valdetor.Shared.Services;
using valdetor.Studio.ApplicationThemeManager;
using valdetor.Studio.Shared.Resources;
using valdetor.Super.Components.Button;
using valdetor.Super.Components.Dialog;
using ColorTranslator = System.Drawing.ColorTranslator;

namespace valdetor.Studio.Shared.Components.ColorPalette
{
    public class ColorPaletteDialog : ComponentBase
    {
        /// <summary>
        /// Working palette that all edits act on. It starts empty for a new palette and is replaced
        /// in OnInitialized by a copy when ColorPalette is supplied.
        /// </summary>
        private SuperColorPalette CurrentColorPalette = new SuperColorPalette();
        /// <summary>
        /// Preview list filled by GeneratePalette. It is emptied each time the generator opens and
        /// copied into the palette by AddColorPallete.
        /// </summary>
        public List<SuperColor> CurrentGeneratedPalette { get; set; } = new List<SuperColor>();
        /// <summary>
        /// Gradient length bound to the number input. It starts at 2, the input's min value.
        /// </summary>
        public int GeneratorSteps { get; set; } = 2;

        [Parameter]
        public EventCallback OnClose { get; set; }

        [Parameter]
        public EventCallback<SuperColorPalette> OnSubmit { get; set; }

        [Parameter]
        public SuperColorPalette ColorPalette { get; set; }

        /// <summary>
        /// True only when a palette was passed in. It switches the header text and the Create or
        /// Update label on the submit button.
        /// </summary>
        public bool EditMode { get; private set; } = false;

        [Inject]
        public required MessageService MessageService { get; set; }

        [Inject]
        public required IStringLocalizer<SharedResources> L { get; set; }

        public bool ColorPickerVisible { get; set; }
        /// <summary>
        /// Detached color shown in the picker dialog. ShowColorPicker or HandleEditColor replaces
        /// it each time the picker opens, and AddColor and UpdateColor clear it after use.
        /// </summary>
        public SuperColor ColorToEdit { get; private set; }

        public bool PaletteGeneratorVisible { get; private set; }

        public SuperColor CurrentColor { get; set; }


        /// <summary>
        /// Chooses which confirm button the picker shows. True routes to UpdateColor (editing a
        /// swatch), false routes to AddColor (new color).
        /// </summary>
        public bool SingleEditMode { get; private set; }

        /// <summary>
        /// Start and end colors of the generator. ShowGeneratePalette creates them as white and
        /// black, and the color inputs in the generator body write to them.
        /// </summary>
        public SuperColor FirstCurrentColor { get; set; }

        public SuperColor EndCurrentColor { get; set; }


        protected override void OnInitialized()
        {
            // Without a parameter the component keeps its empty new SuperColorPalette and stays in
            // create mode.
            if (ColorPalette != null)
            {
                // The with expression copies the palette record and gets a new Colors list, and
                // each color is also copied with its own with. Changing a swatch or the list here
                // therefore leaves the caller's object as it was until Submit hands back the copy.
                // Members other than Colors are copied by reference.
                CurrentColorPalette = ColorPalette with
                {
                    Colors = ColorPalette.Colors.Select(c => c with { }).ToList()
                };

                EditMode = true;
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Main dialog. It is always shown, and its own close action is hidden, so it is closed
            // through OnCloseDialog or the Cancel button, which both run CloseDialog.
            builder.OpenComponent<SuperDialog>(0);
            builder.AddComponentParameter(1, "Width", "45%");
            builder.AddComponentParameter(2, "Height", "50%");
            builder.AddComponentParameter(3, "IsDialogShown", true);
            builder.AddComponentParameter(4, "HideCloseButton", true);
            builder.AddComponentParameter(5, "OnCloseDialog", EventCallback.Factory.Create(this, CloseDialog));
            builder.AddAttribute(6, "Header", (RenderFragment)(header =>
            {
                header.OpenElement(7, "div");
                header.AddAttribute(8, "class", "tw-font-Poppins tw-font-semibold tw-text-xl");
                header.AddContent(9, EditMode ? L["ColorPalette.Edit"].Value : L["ColorPalette.CreateNew"].Value);
                header.CloseElement();
            }));
            builder.AddAttribute(13, "Body", (RenderFragment)(body =>
            {
                body.OpenElement(14, "div");
                body.AddAttribute(15, "class", "tw-flex tw-flex-col tw-h-full tw-w-full tw-space-y-3");

                body.OpenElement(16, "div");
                body.AddAttribute(17, "class", "tw-flex tw-flex-wrap tw-gap-4");
                if (CurrentColorPalette != null)
                {
                    // One row per color: a swatch that opens the picker on a copy of that color,
                    // and an icon that removes it. Each lambda captures the color of its own loop
                    // pass.
                    foreach (var colorSetting in CurrentColorPalette.Colors)
                    {
                        body.OpenElement(18, "div");
                        body.AddAttribute(19, "class", "tw-flex tw-items-center tw-space-x-1");

                        body.OpenElement(20, "div");
                        // HandleEditColor receives the actual list element but edits only a copy
                        // of it. The entry changes only when UpdateColor finds it again by Id.
                        body.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => HandleEditColor(colorSetting)));
                        body.AddAttribute(22, "class", "tw-cursor-pointer tw-w-6 tw-h-6 tw-rounded");
                        body.AddAttribute(23, "style", "background-color:" + colorSetting.HexValue);
                        body.CloseElement();

                        body.OpenElement(25, "svg");
                        // Removal acts straight on the working palette, with no confirmation step.
                        body.AddAttribute(26, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveColorFromPalette(CurrentColorPalette, colorSetting)));
                        body.AddAttribute(27, "xmlns", "http://www.w3.org/2000/svg");
                        body.AddAttribute(28, "viewBox", "0 0 16 16");
                        body.AddAttribute(29, "fill", "currentColor");
                        body.AddAttribute(30, "class", "tw-h-4 tw-w-4 hover:tw-text-danger tw-cursor-pointer");
                        body.AddMarkupContent(31, "<path d=\"M5.28 4.22a.75.75 0 0 0-1.06 1.06L6.94 8l-2.72 2.72a.75.75 0 1 0 1.06 1.06L8 9.06l2.72 2.72a.75.75 0 1 0 1.06-1.06L9.06 8l2.72-2.72a.75.75 0 0 0-1.06-1.06L8 6.94 5.28 4.22Z\"></path>");
                        body.CloseElement();

                        body.CloseElement();
                    }
                }
                body.CloseElement();

                body.OpenElement(33, "div");
                body.AddAttribute(34, "class", "tw-flex tw-space-x-1 tw-justify-end");

                body.OpenComponent<SuperButton>(35);
                body.AddComponentParameter(36, "ButtonSize", ButtonSize.Small);
                // Opens the picker in add mode with a fresh white color.
                body.AddComponentParameter(37, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowColorPicker));
                body.AddAttribute(38, "ChildContent", (RenderFragment)(content => content.AddContent(39, L["ColorPalette.AddColor"].Value)));
                body.CloseComponent();

                body.OpenComponent<SuperButton>(41);
                body.AddComponentParameter(42, "ButtonSize", ButtonSize.Small);
                // Opens the generator, which resets the preview and the start and end colors.
                body.AddComponentParameter(43, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowGeneratePalette));
                body.AddAttribute(44, "ChildContent", (RenderFragment)(content => content.AddContent(45, L["ColorPalette.GeneratePalette"].Value)));
                body.CloseComponent();

                body.CloseElement();
                body.CloseElement();
            }));
            builder.AddAttribute(46, "Footer", (RenderFragment)(footer =>
            {
                footer.OpenElement(47, "div");
                footer.AddAttribute(48, "class", "tw-flex tw-justify-end tw-w-full tw-space-x-2");

                footer.OpenComponent<SuperButton>(49);
                footer.AddComponentParameter(50, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseDialog));
                footer.AddComponentParameter(51, "ButtonStyle", ButtonStyle.Outline);
                footer.AddComponentParameter(52, "ButtonClassColor", "danger");
                footer.AddAttribute(53, "ChildContent", (RenderFragment)(content => content.AddContent(54, L["Action.Cancel"].Value)));
                footer.CloseComponent();

                footer.OpenComponent<SuperButton>(55);
                // Submit checks the name before raising OnSubmit. If the check fails, the dialog
                // stays open.
                footer.AddComponentParameter(56, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Submit));
                footer.AddAttribute(57, "ChildContent", (RenderFragment)(content => content.AddContent(58, EditMode ? L["Action.Update"].Value : L["Action.Create"].Value)));
                footer.CloseComponent();

                footer.CloseElement();
            }));
            builder.CloseComponent();

            // Picker dialog, rendered after the main dialog as a sibling so it appears over it
            // while ColorPickerVisible is true.
            if (ColorPickerVisible)
            {
                builder.OpenComponent<SuperDialog>(63);
                builder.AddComponentParameter(64, "IsDialogShown", true);
                builder.AddComponentParameter(65, "HideCloseButton", true);
                builder.AddComponentParameter(66, "OnCloseDialog", EventCallback.Factory.Create(this, CloseColorPicker));
                builder.AddAttribute(67, "Header", (RenderFragment)(header =>
                {
                    header.OpenElement(68, "div");
                    header.AddAttribute(69, "class", "tw-font-Poppins tw-font-semibold tw-text-xl");
                    header.AddContent(70, L["ColorPalette.SelectColor"].Value);
                    header.CloseElement();
                }));
                builder.AddAttribute(71, "Body", (RenderFragment)(body =>
                {
                    body.OpenElement(72, "div");
                    body.AddAttribute(73, "class", "tw-w-full tw-flex tw-items-center tw-justify-center");
                    body.OpenElement(74, "div");
                    body.AddAttribute(75, "class", "tw-flex tw-space-x-3 tw-items-center tw-w-full tw-space-x-3 tw-py-3");
                    // ColorToEdit is null after AddColor or UpdateColor, so the input is only
                    // drawn while there is a color to edit.
                    if (ColorToEdit != null)
                    {
                        body.OpenElement(76, "div");
                        body.AddAttribute(77, "class", "tw-text-sm tw-font-medium");
                        body.AddContent(78, ColorToEdit.HexValue);
                        body.CloseElement();

                        body.OpenElement(80, "input");
                        body.AddAttribute(81, "class", "tw-flex-1 tw-appearance-none tw-rounded tw-border-0 tw-bg-transparent tw-cursor-pointer");
                        body.AddAttribute(82, "type", "color");
                        body.AddAttribute(83, "value", BindConverter.FormatValue(ColorToEdit.HexValue));
                        // The binder writes the browser color input's value into
                        // ColorToEdit.HexValue on change. SetUpdatesAttributeName tells the
                        // renderer that this event updates the value attribute, so later renders
                        // keep the browser's value in step.
                        body.AddAttribute(84, "onchange", EventCallback.Factory.CreateBinder(this, value => ColorToEdit.HexValue = value, ColorToEdit.HexValue));
                        body.SetUpdatesAttributeName("value");
                        body.CloseElement();
                    }
                    body.CloseElement();
                    body.CloseElement();
                }));
                builder.AddAttribute(85, "Footer", (RenderFragment)(footer =>
                {
                    footer.OpenElement(86, "div");
                    footer.AddAttribute(87, "class", "tw-flex tw-justify-end tw-w-full tw-space-x-2");

                    footer.OpenComponent<SuperButton>(88);
                    footer.AddComponentParameter(89, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseColorPicker));
                    footer.AddComponentParameter(90, "ButtonStyle", ButtonStyle.Outline);
                    footer.AddComponentParameter(91, "ButtonClassColor", "danger");
                    footer.AddAttribute(92, "ChildContent", (RenderFragment)(content => content.AddContent(93, L["Action.Cancel"].Value)));
                    footer.CloseComponent();

                    // The same dialog serves both flows. Only the confirm button differs, chosen
                    // by SingleEditMode.
                    if (SingleEditMode)
                    {
                        footer.OpenComponent<SuperButton>(94);
                        footer.AddComponentParameter(95, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, UpdateColor));
                        footer.AddAttribute(96, "ChildContent", (RenderFragment)(content => content.AddContent(97, L["Action.Update"].Value)));
                        footer.CloseComponent();
                    }
                    else
                    {
                        footer.OpenComponent<SuperButton>(98);
                        footer.AddComponentParameter(99, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddColor));
                        footer.AddAttribute(100, "ChildContent", (RenderFragment)(content => content.AddContent(101, L["Action.Add"].Value)));
                        footer.CloseComponent();
                    }

                    footer.CloseElement();
                }));
                builder.CloseComponent();
            }

            // Generator dialog. It is drawn as a sibling of the other two dialogs while
            // PaletteGeneratorVisible is true.
            if (PaletteGeneratorVisible)
            {
                builder.OpenComponent<SuperDialog>(102);
                builder.AddComponentParameter(103, "IsDialogShown", true);
                builder.AddComponentParameter(104, "HideCloseButton", true);
                builder.AddComponentParameter(105, "OnCloseDialog", EventCallback.Factory.Create(this, ClosePaletteGenerator));
                builder.AddAttribute(106, "Header", (RenderFragment)(header =>
                {
                    header.OpenElement(107, "div");
                    header.AddAttribute(108, "class", "tw-font-Poppins tw-font-semibold tw-text-xl");
                    header.AddContent(109, L["ColorPalette.GenerateTitle"].Value);
                    header.CloseElement();
                }));
                builder.AddAttribute(110, "Body", (RenderFragment)(body =>
                {
                    body.OpenElement(111, "div");
                    body.AddAttribute(112, "class", "tw-flex tw-flex-col tw-w-full tw-space-y-3");

                    body.OpenElement(113, "div");
                    body.AddAttribute(114, "class", "tw-w-full tw-flex tw-items-center tw-justify-center");
                    body.OpenElement(115, "div");
                    body.AddAttribute(116, "class", "tw-flex tw-space-x-3 tw-items-center tw-w-full tw-space-x-3 tw-py-3");

                    if (FirstCurrentColor != null)
                    {
                        body.OpenElement(117, "div");
                        body.AddAttribute(118, "class", "tw-text-sm tw-font-medium");
                        body.AddContent(119, L["ColorPalette.StartColor"].Value);
                        body.CloseElement();

                        body.OpenElement(121, "input");
                        body.AddAttribute(122, "class", "tw-flex-1 tw-appearance-none tw-rounded tw-border-0 tw-bg-transparent tw-cursor-pointer");
                        body.AddAttribute(123, "type", "color");
                        body.AddAttribute(124, "value", BindConverter.FormatValue(FirstCurrentColor.HexValue));
                        // Start and end inputs only change FirstCurrentColor and EndCurrentColor.
                        // The preview updates only when Generate is pressed.
                        body.AddAttribute(125, "onchange", EventCallback.Factory.CreateBinder(this, value => FirstCurrentColor.HexValue = value, FirstCurrentColor.HexValue));
                        body.SetUpdatesAttributeName("value");
                        body.CloseElement();
                    }

                    if (EndCurrentColor != null)
                    {
                        body.OpenElement(126, "div");
                        body.AddAttribute(127, "class", "tw-text-sm tw-font-medium");
                        body.AddContent(128, L["ColorPalette.EndColor"].Value);
                        body.CloseElement();

                        body.OpenElement(130, "input");
                        body.AddAttribute(131, "class", "tw-flex-1 tw-appearance-none tw-rounded tw-border-0 tw-bg-transparent tw-cursor-pointer");
                        body.AddAttribute(132, "type", "color");
                        body.AddAttribute(133, "value", BindConverter.FormatValue(EndCurrentColor.HexValue));
                        body.AddAttribute(134, "onchange", EventCallback.Factory.CreateBinder(this, value => EndCurrentColor.HexValue = value, EndCurrentColor.HexValue));
                        body.SetUpdatesAttributeName("value");
                        body.CloseElement();
                    }

                    body.OpenElement(135, "div");
                    body.AddAttribute(136, "class", "tw-text-sm tw-font-medium");
                    body.AddContent(137, L["ColorPalette.Steps"].Value);
                    body.CloseElement();

                    // The min and max attributes apply to the browser's number input.
                    // GeneratorSteps takes the bound value as parsed, and GenerateColorGradient
                    // works on whatever count it gets.
                    body.OpenElement(139, "input");
                    body.AddAttribute(140, "type", "number");
                    body.AddAttribute(141, "min", "2");
                    body.AddAttribute(142, "max", "20");
                    body.AddAttribute(143, "value", BindConverter.FormatValue(GeneratorSteps, CultureInfo.InvariantCulture));
                    // Invariant culture makes the value format and parse the same way in every
                    // locale.
                    body.AddAttribute(144, "onchange", EventCallback.Factory.CreateBinder(this, value => GeneratorSteps = value, GeneratorSteps, CultureInfo.InvariantCulture));
                    body.SetUpdatesAttributeName("value");
                    body.CloseElement();

                    body.CloseElement();
                    body.CloseElement();

                    // Preview swatches open the picker on a copy as well. UpdateColor then finds
                    // the original in CurrentGeneratedPalette because its Id is not in the
                    // palette.
                    if (CurrentGeneratedPalette != null)
                    {
                        body.OpenElement(145, "div");
                        body.AddAttribute(146, "class", "tw-flex tw-space-x-1");
                        foreach (var color in CurrentGeneratedPalette)
                        {
                            body.OpenElement(147, "div");
                            body.AddAttribute(148, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => HandleEditColor(color)));
                            body.AddAttribute(149, "class", "tw-cursor-pointer tw-w-6 tw-h-6 tw-border tw-rounded");
                            body.AddAttribute(150, "style", "background-color:" + color.HexValue);
                            body.CloseElement();
                        }
                        body.CloseElement();
                    }

                    body.OpenComponent<SuperButton>(151);
                    body.AddComponentParameter(152, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, GeneratePalette));
                    body.AddAttribute(153, "ChildContent", (RenderFragment)(content => content.AddContent(154, L["Action.Generate"].Value)));
                    body.CloseComponent();

                    body.CloseElement();
                }));
                builder.AddAttribute(155, "Footer", (RenderFragment)(footer =>
                {
                    footer.OpenElement(156, "div");
                    footer.AddAttribute(157, "class", "tw-flex tw-justify-end tw-w-full tw-space-x-2");

                    footer.OpenComponent<SuperButton>(158);
                    footer.AddComponentParameter(159, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClosePaletteGenerator));
                    footer.AddComponentParameter(160, "ButtonStyle", ButtonStyle.Outline);
                    footer.AddComponentParameter(161, "ButtonClassColor", "danger");
                    footer.AddAttribute(162, "ChildContent", (RenderFragment)(content => content.AddContent(163, L["Action.Cancel"].Value)));
                    footer.CloseComponent();

                    footer.OpenComponent<SuperButton>(165);
                    // Add replaces the palette's colors with the preview instead of appending to
                    // them.
                    footer.AddComponentParameter(166, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddColorPallete));
                    footer.AddAttribute(167, "ChildContent", (RenderFragment)(content => content.AddContent(168, L["Action.Add"].Value)));
                    footer.CloseComponent();

                    footer.CloseElement();
                }));
                builder.CloseComponent();
            }
        }

        #region Events

        /// <summary>
        /// Only raises OnClose. The working copy is not passed back, so unsubmitted edits go no
        /// further.
        /// </summary>
        private async Task CloseDialog()
        {
            await OnClose.InvokeAsync();
        }

        private async Task Submit()
        {
            // Empty or whitespace-only names are refused with a localized error, and OnSubmit is
            // not raised.
            if (string.IsNullOrWhiteSpace(CurrentColorPalette.Name))
            {
                MessageService.ShowError(L["ColorPalette.NameRequired"]);
                return;
            }


            // Passes the working copy, not the ColorPalette parameter, so the caller receives the
            // edited colors.
            await OnSubmit.InvokeAsync(CurrentColorPalette);
        }

        /// <summary>
        /// Prepares the picker for adding: a new white color with a fresh Id, and SingleEditMode
        /// false so the Add button is shown.
        /// </summary>
        private async Task ShowColorPicker()
        {
            ColorPickerVisible = true;
            ColorToEdit = new SuperColor(System.Guid.NewGuid(), "#ffffff");
            SingleEditMode = false;

            // The same short delay followed by InvokeAsync(StateHasChanged) ends most handlers
            // below, so the changed flags and lists are rendered once the handler resumes.
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }


        /// <summary>
        /// Each opening starts from an empty preview, a white start color and a black end color.
        /// Values from an earlier session are discarded.
        /// </summary>
        private async Task ShowGeneratePalette()
        {
            PaletteGeneratorVisible = true;
            CurrentGeneratedPalette = new List<SuperColor>();
            FirstCurrentColor = new SuperColor(System.Guid.NewGuid(), "#ffffff");
            EndCurrentColor = new SuperColor(System.Guid.NewGuid(), "#000000");

            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Only hides the dialog. The preview and the start and end colors stay in place until
        /// ShowGeneratePalette resets them.
        /// </summary>
        private async Task ClosePaletteGenerator()
        {
            PaletteGeneratorVisible = false;

            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Sets the edited color's hex value and re-renders, or shows the ColorRequired error when
        /// there is no color to edit. The two handlers below do the same for the generator's start
        /// and end colors.
        /// </summary>
        private async Task HandleColorChanged(string color)
        {
            if (ColorToEdit == null)
            {
                MessageService.ShowError(L["ColorPalette.ColorRequired"]);
                return;
            }

            ColorToEdit.HexValue = color;

            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        private async Task HandleFirstColorChanged(string color)
        {
            if (FirstCurrentColor == null)
            {
                MessageService.ShowError(L["ColorPalette.ColorRequired"]);
                return;
            }

            FirstCurrentColor.HexValue = color;

            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        private async Task HandleEndColorChanged(string color)
        {
            if (EndCurrentColor == null)
            {
                MessageService.ShowError(L["ColorPalette.ColorRequired"]);
                return;
            }

            EndCurrentColor.HexValue = color;

            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Hides the picker without adding or updating anything. ColorToEdit stays set but is
        /// replaced on the next opening.
        /// </summary>
        private async Task CloseColorPicker()
        {
            ColorPickerVisible = false;
            CurrentColor = null;

            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        private async Task AddColor()
        {
            if (ColorToEdit == null)
            {
                MessageService.ShowError(L["ColorPalette.ColorRequired"]);
                return;
            }

            // Adds a new SuperColor with a fresh Id instead of ColorToEdit itself, so each palette
            // entry gets its own Id.
            CurrentColorPalette.Colors.Add(new SuperColor(System.Guid.NewGuid(), ColorToEdit.HexValue));

            // Reorders the list by each color's CreatedDate. OrderBy is a stable sort, so colors
            // with equal dates keep their insertion order.
            CurrentColorPalette.Colors = CurrentColorPalette.Colors.OrderBy(x => x.CreatedDate).ToList();

            ColorPickerVisible = false;
            ColorToEdit = null;

            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        private async Task UpdateColor()
        {
            if (ColorToEdit == null)
            {
                MessageService.ShowError(L["ColorPalette.ColorRequired"]);
                return;
            }

            // A copy opened from the generator preview has an Id that is not in
            // CurrentColorPalette.Colors, so it is matched in CurrentGeneratedPalette instead.
            var color = CurrentColorPalette.Colors.FirstOrDefault(x => x.Id == ColorToEdit.Id)
                ?? CurrentGeneratedPalette?.FirstOrDefault(x => x.Id == ColorToEdit.Id);
            // If no color with that Id is found in either list, nothing changes, but the picker
            // still closes.
            if (color != null)
            {
                // Only the hex value is copied onto the original entry. Its Id and other members
                // stay as they were.
                color.HexValue = ColorToEdit.HexValue;
            }

            ColorPickerVisible = false;
            ColorToEdit = null;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        private async Task GeneratePalette()
        {
            // Both colors are created by ShowGeneratePalette, which runs before the Generate
            // button can be shown.
            ArgumentNullException.ThrowIfNull(FirstCurrentColor, nameof(FirstCurrentColor));
            ArgumentNullException.ThrowIfNull(EndCurrentColor, nameof(EndCurrentColor));

            var colors = GenerateColorGradient(FirstCurrentColor.HexValue, EndCurrentColor.HexValue, GeneratorSteps);

            CurrentGeneratedPalette = new List<SuperColor>();
            // Each generated color gets a fresh Id, so the preview entries can be matched one by
            // one in UpdateColor.
            foreach (var color in colors)
            {
                CurrentGeneratedPalette.Add(new SuperColor(System.Guid.NewGuid(), color));
            }

            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Linear RGB interpolation that returns steps colors, with both end colors included. For
        /// example, #ffffff to #000000 with 3 steps gives ratios 0, 0.5 and 1. The red value at the
        /// middle step is (int)(255 + (0 - 255) * 0.5) = (int)127.5 = 127, so the result is
        /// #FFFFFF, #7F7F7F and #000000.
        /// </summary>
        public List<string> GenerateColorGradient(string startColorHex, string endColorHex, int steps)
        {
            // ColorTranslator.FromHtml parses the "#rrggbb" strings that the color inputs produce.
            var startColor = ColorTranslator.FromHtml(startColorHex);

            var endColor = ColorTranslator.FromHtml(endColorHex);

            var gradient = new List<string>();

            // A steps value of zero or less skips the loop and returns an empty list.
            for (var i = 0; i < steps; i++)
            {
                // The divisor steps - 1 makes the last ratio exactly 1, so the end color is
                // reached. With one step the ratio is 0, which gives just the start color and
                // avoids dividing by zero.
                var ratio = steps > 1 ? (float)i / (steps - 1) : 0f;

                // Each channel lies between two byte values because the ratio runs from 0 to 1.
                // The int cast truncates the fraction, and the result stays in the 0 to 255 range
                // that Color.FromArgb needs.
                var r = (int)(startColor.R + (endColor.R - startColor.R) * ratio);
                var g = (int)(startColor.G + (endColor.G - startColor.G) * ratio);
                var b = (int)(startColor.B + (endColor.B - startColor.B) * ratio);

                var hex = ColorTranslator.ToHtml(System.Drawing.Color.FromArgb(r, g, b));
                gradient.Add(hex);
            }

            return gradient;
        }

        private async Task AddColorPallete()
        {
            // The preview list is created whenever the generator opens and by each GeneratePalette
            // run, so this check only fails if it was cleared elsewhere.
            ArgumentNullException.ThrowIfNull(CurrentGeneratedPalette, nameof(CurrentGeneratedPalette));

            // Discards every existing palette color. The preview is then copied with new Ids, so
            // the palette and the preview share no instances.
            CurrentColorPalette.Colors = new List<SuperColor>();

            foreach (var color in CurrentGeneratedPalette)
            {
                CurrentColorPalette.Colors.Add(new SuperColor(System.Guid.NewGuid(), color.HexValue));
            }

            // Closing goes through ClosePaletteGenerator so that the hide flag and the re-render
            // follow the same path as Cancel.
            await ClosePaletteGenerator();
        }

        private async Task HandleEditColor(SuperColor color)
        {
            // The with expression creates a new record that keeps the same Id, so picker edits
            // stay off the shown entry until UpdateColor matches it by Id and copies the hex value
            // over.
            ColorToEdit = color with
            {
            };

            // SingleEditMode set to true routes the picker's confirm button to UpdateColor instead
            // of AddColor.
            ColorPickerVisible = true;
            SingleEditMode = true;

            await Task.Delay(1);

            await InvokeAsync(StateHasChanged);
        }

        private async Task RemoveColorFromPalette(SuperColorPalette palette, SuperColor color)
        {
            // List.Remove deletes only the first element equal to color. If there is no match, the
            // list is left unchanged.
            palette.Colors.Remove(color);

            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        #endregion
    }
}
