/*
 * Renders a table of saved chart color palettes, a row of swatches for the chart colors currently
 * set on ApplicationTheme, and a button that opens the palette dialog. Each row's icons call the
 * apply, edit or confirm-delete handlers for that row's palette. The handlers set the selected
 * palette and a visibility flag, and BuildRenderTree reads those same properties to decide which
 * dialog to render. Submitting the dialog merges the palette into ColorPalettes by name. Every
 * handler ends by clearing or setting the flags and requesting a re-render, so the dialogs appear
 * and disappear on the next render.
 */
using valdetor.Shared.Services;
using valdetor.Studio.Helpers;
using valdetor.Studio.ApplicationThemeManager;
using valdetor.Studio.Shared.Components.ColorPalette;
using valdetor.Super.Components.Button;
using valdetor.Super.Components.Dialog;
using valdetor.Blazor.SimpleComponents.Label;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace valdetor.Studio.Shared.Pages.Theme.Components
{
    public class ApplicationChartColorPalettes : ComponentBase
    {
        /// <summary>
        /// Shared by the saved-palette rows and the current-colors row, so swatches in both places
        /// render the same size and border.
        /// </summary>
        private const string SwatchClass = "tw-w-6 tw-h-6 tw-border tw-rounded";
        private const string IconClass = "tw-w-4 tw-h-4 hover:tw-text-primary tw-cursor-pointer";
        private const string DeleteIconClass = "tw-w-4 tw-h-4 hover:tw-text-danger tw-cursor-pointer";
        private const string SvgNamespace = "http://www.w3.org/2000/svg";

        /// <summary>
        /// Raw SVG inner markup, emitted with AddMarkupContent inside the svg elements built in
        /// BuildRenderTree, so it is inserted as markup and not encoded as text.
        /// </summary>
        private const string ApplyIconPath = "<path d=\"m11.998 2.005c5.517 0 9.997 4.48 9.997 9.997 0 5.518-4.48 9.998-9.997 9.998-5.518 0-9.998-4.48-9.998-9.998 0-5.517 4.48-9.997 9.998-9.997zm0 1.5c-4.69 0-8.498 3.807-8.498 8.497s3.808 8.498 8.498 8.498 8.497-3.808 8.497-8.498-3.807-8.497-8.497-8.497zm-5.049 8.886 3.851 3.43c.142.128.321.19.499.19.202 0 .405-.081.552-.242l5.953-6.509c.131-.143.196-.323.196-.502 0-.41-.331-.747-.748-.747-.204 0-.405.082-.554.243l-5.453 5.962-3.298-2.938c-.144-.127-.321-.19-.499-.19-.415 0-.748.335-.748.746 0 .205.084.409.249.557z\" fill-rule=\"nonzero\"></path>";
        private const string EditIconPath = "<path d=\"M1.438 16.872l-1.438 7.128 7.127-1.438 12.642-12.64-5.69-5.69-12.641 12.64zm2.271 2.253l-.85-.849 11.141-11.125.849.849-11.14 11.125zm20.291-13.436l-2.817 2.819-5.69-5.691 2.816-2.817 5.691 5.689z\"></path>";
        private const string DeleteIconPath = "<path fill-rule=\"evenodd\" d=\"M16.5 4.478v.227a48.816 48.816 0 013.878.512.75.75 0 11-.256 1.478l-.209-.035-1.005 13.07a3 3 0 01-2.991 2.77H8.084a3 3 0 01-2.991-2.77L4.087 6.66l-.209.035a.75.75 0 01-.256-1.478A48.567 48.567 0 017.5 4.705v-.227c0-1.564 1.213-2.9 2.816-2.951a52.662 52.662 0 013.369 0c1.603.051 2.815 1.387 2.815 2.951zm-6.136-1.452a51.196 51.196 0 013.273 0C14.39 3.05 15 3.684 15 4.478v.113a49.488 49.488 0 00-6 0v-.113c0-.794.609-1.428 1.364-1.452zm-.355 5.945a.75.75 0 10-1.5.058l.347 9a.75.75 0 101.499-.058l-.346-9zm5.48.058a.75.75 0 10-1.498-.058l-.347 9a.75.75 0 001.5.058l.345-9z\" clip-rule=\"evenodd\"></path>";

        [Inject] public required ServerSettingsHelper ServerSettingsHelper { get; set; }
        [Inject] public required MessageService MessageService { get; set; }

        /// <summary>
        /// Palettes listed in the table and updated by HandleUpdatePalette and DeletePallete; null
        /// renders an empty table and is replaced by an empty list on the first submit.
        /// </summary>
        public List<SuperColorPalette>? ColorPalettes { get; set; }

        /// <summary>
        /// Passed as the dialog's ColorPalette parameter; null when the dialog is opened through
        /// OpenNewPaletteDialog after ClosePalleteDialog has cleared it.
        /// </summary>
        public SuperColorPalette? PaletteToEdit { get; private set; }
        public bool ColorPaletteDialogVisible { get; private set; }

        /// <summary>
        /// Held between the delete-icon click and the confirmation so DeletePallete knows which
        /// palette to remove.
        /// </summary>
        public SuperColorPalette? PaletteToDelete { get; private set; }

        public bool ConfirmDeleteDialogVisible { get; private set; }

        /// <summary>
        /// Selecting a palette and raising the flag makes the next render include
        /// ColorPaletteDialog with this palette.
        /// </summary>
        private async Task EditPalette(SuperColorPalette palette)
        {
            PaletteToEdit = palette;
            ColorPaletteDialogVisible = true;
            //we need to force element to mount
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }
        /// <summary>
        /// Changes only the theme's chart colors, not ColorPalettes; the current-colors row reads
        /// GetChartColors on every render, so the re-render shows the new swatches.
        /// </summary>
        private async Task SetColorPalette(SuperColorPalette palette)
        {
            // Projects each color to its hex string in palette order, so a palette of three colors
            // yields a three-element list.
            ApplicationTheme.SetChartColors(palette.Colors.Select(x => x.HexValue).ToList());
            //we need to force element to mount
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// The icon click only opens the confirmation; nothing is removed until OnConfirmClick
        /// reaches DeletePallete.
        /// </summary>
        private async Task ConfirmDeletePalette(SuperColorPalette palette)
        {
            PaletteToDelete = palette;
            ConfirmDeleteDialogVisible = true;
            //we need to force element to mount
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);

        }

        /// <summary>
        /// PaletteToEdit is not set here, so the dialog gets whatever ClosePalleteDialog left,
        /// which is null after any earlier close.
        /// </summary>
        private async Task OpenNewPaletteDialog()
        {
            ColorPaletteDialogVisible = true;

            //we need to force element to mount
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }
        /// <summary>
        /// Wired to OnConfirmClick; after the removal attempt it always closes the dialog, so the
        /// flag and PaletteToDelete are reset even when nothing was removed.
        /// </summary>
        private async Task DeletePallete()
        {
            if (PaletteToDelete != null)
            {
                // List.Remove drops the first element equal to PaletteToDelete and does nothing if
                // none matches or the list is null.
                ColorPalettes?.Remove(PaletteToDelete);
            }
            await CloseDeletePalleteDialog();

        }
        /// <summary>
        /// Serves close, cancel and, through DeletePallete, confirm, so every exit path clears the
        /// pending palette.
        /// </summary>
        private async Task CloseDeletePalleteDialog()
        {
            PaletteToDelete = null;
            ConfirmDeleteDialogVisible = false;
            //we need to force element to mount
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);

        }
        /// <summary>
        /// Clearing PaletteToEdit here is what lets the next OpenNewPaletteDialog pass null to the
        /// dialog.
        /// </summary>
        private async Task ClosePalleteDialog()
        {
            PaletteToEdit = null;
            ColorPaletteDialogVisible = false;
            //we need to force element to mount
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);

        }

        /// <summary>
        /// OnSubmit handler of the palette dialog; a null palette skips the merge but still closes
        /// the dialog.
        /// </summary>
        private async Task HandleUpdatePalette(SuperColorPalette palette)
        {

            // Creating the list lazily lets a first submit work even when no palettes were
            // supplied.
            if (ColorPalettes == null)
                ColorPalettes = new List<SuperColorPalette>(); //lets make sure it's never null


            if (palette != null)
            {

                //let's check if this is a new palette
                var colorPalette = ColorPalettes.FirstOrDefault(x => x.Name == palette.Name);
                if (colorPalette != null)
                {
                    // Only Colors is copied onto the stored object, so its other properties are
                    // kept.
                    colorPalette.Colors = palette.Colors; //set the new colors
                }
                else
                {
                    ColorPalettes.Add(palette); //add the new color palette
                }


            }
            await ClosePalleteDialog();
        }

        /// <summary>
        /// Sequence numbers are fixed per source position; inside the loops the same numbers repeat
        /// for each palette and color, and rows are diffed by position since no key is set.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-h-4/5");
            builder.AddMarkupContent(2, "<div class=\"tw-py-4 tw-flex tw-flex-shrink-0\"><h2 class=\"tw-font-Poppins tw-font-semibold tw-text-2xl tw-text-headertext\">Chart Color Palettes</h2></div>");

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "tw-flex tw-flex-col tw-space-y-3");

            builder.OpenComponent<ValdetorLabel>(5);
            builder.AddComponentParameter(6, "LabelText", "Chart Palettes");
            builder.CloseComponent();

            builder.AddMarkupContent(7, "<div class=\"tw-grid tw-grid-cols-3 tw-w-full tw-max-w-screen-2xl tw-pt-3\"><div class=\"tw-font-semibold\">Name</div><div class=\"tw-font-semibold\">Palette</div><div></div></div>");

            //list of saved palettes
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "tw-grid tw-grid-cols-3 tw-w-full tw-max-w-screen-2xl tw-divide-y");
            // With a null list the grid container is still emitted, just without rows.
            if (ColorPalettes != null)
            {
                // Each row adds three grid cells (name, swatches, actions) to the three-column
                // grid, so the cells line up under the header row.
                foreach (var palette in ColorPalettes)
                {
                    builder.OpenElement(10, "div");
                    builder.AddAttribute(11, "class", "tw-py-3");
                    builder.AddContent(12, palette.Name);
                    builder.CloseElement();

                    builder.OpenElement(13, "div");
                    builder.AddAttribute(14, "class", "tw-py-3");
                    builder.OpenElement(15, "div");
                    builder.AddAttribute(16, "class", "tw-flex tw-space-x-1");
                    // Swatches follow the order of palette.Colors, the same order SetColorPalette
                    // passes to the theme.
                    foreach (var color in palette.Colors)
                    {
                        builder.OpenElement(17, "div");
                        builder.AddAttribute(18, "class", SwatchClass);
                        // HexValue goes straight into the inline style, so it must already be a
                        // valid CSS color string.
                        builder.AddAttribute(19, "style", "background-color:" + color.HexValue);
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.OpenElement(20, "div");
                    builder.AddAttribute(21, "class", "tw-flex tw-items-center tw-justify-end tw-space-x-8 tw-py-3");

                    //apply palette
                    builder.OpenElement(22, "svg");
                    // The foreach variable is fresh on each iteration, so each lambda captures its
                    // own row's palette and not the last one.
                    builder.AddAttribute(23, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetColorPalette(palette)));
                    builder.AddAttribute(24, "fill", "currentColor");
                    builder.AddAttribute(25, "class", IconClass);
                    builder.AddAttribute(26, "clip-rule", "evenodd");
                    builder.AddAttribute(27, "fill-rule", "evenodd");
                    builder.AddAttribute(28, "stroke-linejoin", "round");
                    builder.AddAttribute(29, "stroke-miterlimit", "2");
                    builder.AddAttribute(30, "viewBox", "0 0 24 24");
                    builder.AddAttribute(31, "xmlns", SvgNamespace);
                    builder.AddMarkupContent(32, ApplyIconPath);
                    builder.CloseElement();

                    //edit palette
                    builder.OpenElement(33, "svg");
                    builder.AddAttribute(34, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => EditPalette(palette)));
                    builder.AddAttribute(35, "fill", "currentColor");
                    builder.AddAttribute(36, "class", IconClass);
                    builder.AddAttribute(37, "xmlns", SvgNamespace);
                    builder.AddAttribute(38, "viewBox", "0 0 24 24");
                    builder.AddMarkupContent(39, EditIconPath);
                    builder.CloseElement();

                    //delete palette
                    builder.OpenElement(40, "svg");
                    builder.AddAttribute(41, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ConfirmDeletePalette(palette)));
                    builder.AddAttribute(42, "xmlns", SvgNamespace);
                    builder.AddAttribute(43, "viewBox", "0 0 24 24");
                    builder.AddAttribute(44, "fill", "currentColor");
                    builder.AddAttribute(45, "class", DeleteIconClass);
                    builder.AddMarkupContent(46, DeleteIconPath);
                    builder.CloseElement();

                    builder.CloseElement();
                }
            }
            builder.CloseElement();

            //colors currently in use
            builder.OpenElement(47, "div");
            builder.OpenElement(48, "div");
            builder.AddAttribute(49, "class", "tw-flex tw-flex-wrap tw-space-x-1 tw-gap-1");
            // Read from the theme on every render rather than from ColorPalettes, so it reflects
            // whatever palette was last applied.
            foreach (var hexValue in ApplicationTheme.GetChartColors())
            {
                builder.OpenElement(50, "div");
                builder.AddAttribute(51, "class", SwatchClass);
                builder.AddAttribute(52, "style", "background-color:" + hexValue);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(53, "div");
            builder.AddAttribute(54, "class", "tw-pt-3");
            builder.OpenComponent<SuperButton>(55);
            builder.AddComponentParameter(56, "FullWidth", false);
            // Opens the same dialog used for editing; with PaletteToEdit null it is treated as a
            // new palette.
            builder.AddComponentParameter(57, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenNewPaletteDialog));
            builder.AddAttribute(58, "ChildContent", (RenderFragment)(content => content.AddContent(59, "Create New Color Palette")));
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();

            // The dialog exists in the tree only while the flag is set, so it is created anew each
            // time it opens and torn down on close.
            if (ColorPaletteDialogVisible)
            {
                builder.OpenComponent<ColorPaletteDialog>(60);
                // A palette passed here is the same object stored in ColorPalettes, not a copy.
                builder.AddComponentParameter(61, "ColorPalette", PaletteToEdit);
                builder.AddComponentParameter(62, "OnClose", EventCallback.Factory.Create(this, ClosePalleteDialog));
                builder.AddComponentParameter(63, "OnSubmit", EventCallback.Factory.Create<SuperColorPalette>(this, HandleUpdatePalette));
                builder.CloseComponent();
            }

            // IsDialogShown is always true because visibility is controlled by adding or omitting
            // the component, not by the parameter.
            if (ConfirmDeleteDialogVisible)
            {
                builder.OpenComponent<SuperConfirmationDialog>(64);
                builder.AddComponentParameter(65, "IsDialogShown", true);
                builder.AddComponentParameter(66, "Title", "Remove Color Palette");
                builder.AddComponentParameter(67, "Text", "Are you sure you want to delete color palette?");
                builder.AddComponentParameter(68, "OnCloseDialog", EventCallback.Factory.Create(this, CloseDeletePalleteDialog));
                builder.AddComponentParameter(69, "OnCancelClick", EventCallback.Factory.Create(this, CloseDeletePalleteDialog));
                // Confirm goes to DeletePallete, while close and cancel go straight to
                // CloseDeletePalleteDialog and leave ColorPalettes unchanged.
                builder.AddComponentParameter(70, "OnConfirmClick", EventCallback.Factory.Create(this, DeletePallete));
                builder.CloseComponent();
            }
        }

    }
}
