using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Sections;

namespace valdetor.Studio.Website.Components.Account.Shared
{
    /// <summary>
    /// Layout of the account pages: the picture, title and subtitle each page puts into the sections
    /// "account-image", "account-title" and "account-subtitle", then the page itself.
    /// </summary>
    public class AccountLayout : LayoutComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "account-layout tw-flex tw-min-h-screen tw-items-center tw-justify-center");
            __builder.OpenElement(2, "div");
            __builder.AddAttribute(3, "class", "account-image tw-hidden md:tw-block tw-w-1/2");
            AddOutlet(__builder, 20, "account-image");
            __builder.CloseElement();
            __builder.OpenElement(5, "div");
            __builder.AddAttribute(6, "class", "account-content tw-flex tw-flex-col tw-space-y-4");
            __builder.OpenElement(7, "h1");
            __builder.AddAttribute(8, "class", "tw-text-2xl tw-font-semibold");
            AddOutlet(__builder, 22, "account-title");
            __builder.CloseElement();
            __builder.OpenElement(10, "p");
            __builder.AddAttribute(11, "class", "tw-text-gray-500");
            AddOutlet(__builder, 24, "account-subtitle");
            __builder.CloseElement();
            __builder.AddContent(13, Body);
            __builder.CloseElement();
            __builder.CloseElement();
        }

        private static void AddOutlet(RenderTreeBuilder builder, int sequence, string sectionName)
        {
            builder.OpenComponent<SectionOutlet>(sequence);
            builder.AddComponentParameter(sequence + 1, "SectionName", sectionName);
            builder.CloseComponent();
        }
    }
}
