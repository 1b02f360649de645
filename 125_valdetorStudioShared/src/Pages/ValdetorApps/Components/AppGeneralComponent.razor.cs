/*
 * Renders the section that edits an app's name and description, with labels taken from the
 * localizer L inherited from BaseAppComponent. An outer flex column holds a name input that takes
 * focus on render and a description text area. Both inputs read their values from ValdetorApp and
 * write edits back onto the same object.
 */
using valdetor.Blazor.SimpleComponents.Inputs;
using Microsoft.AspNetCore.Components;

namespace valdetor.Studio.Shared.Pages.ValdetorApps.Components
{
    /// <summary>
    /// Edit general details of App
    /// </summary>
    public class AppGeneralComponent : BaseAppComponent
    {
        /// <summary>
        /// The sequence numbers are fixed constants for each position, so Blazor's diffing matches
        /// frames across renders; they must stay unique and unchanged.
        /// </summary>
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "tw-flex tw-flex-col tw-space-y-3 tw-w-full tw-h-full tw-px-8 tw-mx-auto");
            // ValdetorApp may be null, and then only the empty styled container renders.
            if (ValdetorApp != null)
            {
                __builder.OpenComponent<valdetor.Blazor.SimpleComponents.Inputs.ValdetorSimpleInputText>(2);
                __builder.AddComponentParameter(3, "FocusOnRender", true);
                __builder.AddComponentParameter(4, "LabelText", (string)L["Label.Name"]);
                __builder.AddComponentParameter(5, "Value", ValdetorApp.Title);
                // Edits are written straight onto ValdetorApp. No callback reaches the parent.
                __builder.AddComponentParameter(6, "ValueChanged",
                    EventCallback.Factory.Create<string>(this, (string value) => ValdetorApp.Title = value));
                __builder.CloseComponent();
                // This flex-1 wrapper takes up the column's remaining height, so the FullHeight
                // text area fills the space below the name input.
                __builder.OpenElement(7, "div");
                __builder.AddAttribute(8, "class", "tw-flex-1");
                __builder.OpenComponent<valdetor.Blazor.SimpleComponents.Inputs.ValdetorSimpleInputTextArea>(9);
                __builder.AddComponentParameter(10, "FullHeight", true);
                __builder.AddComponentParameter(11, "LabelText", (string)L["Label.Description"]);
                __builder.AddComponentParameter(12, "Value", ValdetorApp.Description);
                // Edits go back directly onto ValdetorApp.Description, as the name edits do onto
                // Title.
                __builder.AddComponentParameter(13, "ValueChanged",
                    EventCallback.Factory.Create<string>(this, (string value) => ValdetorApp.Description = value));
                __builder.CloseComponent();
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }
    }
}
