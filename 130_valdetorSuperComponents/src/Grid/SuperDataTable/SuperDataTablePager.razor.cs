/*
 * Renders pager controls for rows already split into pages: first, previous, a page-number select,
 * next and last. PagedRows is read only for its Count, each entry counting as one page, and must
 * not be null when rendering or navigating. Every control goes through HandlePageSelection, which
 * stores CurrentPage and raises OnPageUpdated with the zero-based index, so the parent can show
 * that page. After the first render, the pager raises OnPageUpdated once for page 0, which tells
 * the parent to show the first page.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;

namespace valdetor.Super.Components.Grid.SuperDataTable
{
    public class SuperDataTablePager : ComponentBase
    {
        [Parameter]
        public EventCallback<int> OnPageUpdated { get; set; }

        [Parameter]
        public List<DataRow[]> PagedRows { get; set; }

        /// <summary>
        /// Zero-based. The select shows it plus one, so page 0 appears as "1".
        /// </summary>
        public int CurrentPage { get; private set; } = 0;

        /// <summary>
        /// Runs only after the first render; later renders do not re-raise the page.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                await HandlePageSelection(new ChangeEventArgs() { Value = CurrentPage });
            }
        }


        /// <summary>
        /// The value is formatted and parsed, so the select's string values and the ints from the
        /// navigation methods both work. "2" from the select sets CurrentPage to 2, shown as page
        /// 3. Values that do not parse are ignored, leaving CurrentPage and the parent untouched.
        /// No range check is made here; the callers bound the value.
        /// </summary>
        public async Task HandlePageSelection(ChangeEventArgs args)
        {
            var val = $"{args.Value}";
            var parsed = int.TryParse(val, out var pageSelected);

            if (parsed)
            {
                CurrentPage = pageSelected;
                await OnPageUpdated.InvokeAsync(pageSelected);
            }
        }

        /// <summary>
        /// With 5 pages, next moves only while CurrentPage is below 4.
        /// </summary>
        public async Task GetNextPage()
        {
            if (CurrentPage < PagedRows.Count - 1)
            {
                await HandlePageSelection(new ChangeEventArgs() { Value = CurrentPage + 1 });
            }
        }

        /// <summary>
        /// Already on page 0, previous does nothing and raises no event.
        /// </summary>
        public async Task GetPreviousPage()
        {
            if (CurrentPage > 0)
            {
                await HandlePageSelection(new ChangeEventArgs() { Value = CurrentPage - 1 });
            }
        }

        /// <summary>
        /// Raises nothing when already on the first page.
        /// </summary>
        public async Task GetFirstPage()
        {
            if (CurrentPage != 0)
            {
                await HandlePageSelection(new ChangeEventArgs() { Value = 0 });
            }
        }

        /// <summary>
        /// With 5 pages the target is index 4. Nothing is raised when already there.
        /// </summary>
        public async Task GetLastPage()
        {
            if (CurrentPage != PagedRows.Count - 1)
            {
                await HandlePageSelection(new ChangeEventArgs() { Value = PagedRows.Count - 1 });
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-flex tw-space-x-4 tw-items-center tw-justify-center tw-text-secondary tw-font-Poppins tw-font-medium tw-p-2 tw-text-sm");

            builder.OpenElement(2, "svg");
            builder.AddAttribute(3, "xmlns", "http://www.w3.org/2000/svg");
            builder.AddAttribute(4, "class", "tw-h-4 tw-w-4 tw-cursor-pointer hover:tw-opacity-50");
            builder.AddAttribute(5, "fill", "none");
            builder.AddAttribute(6, "viewBox", "0 0 24 24");
            builder.AddAttribute(7, "stroke", "currentColor");
            builder.AddAttribute(8, "stroke-width", "2");
            // Each arrow is an svg element with its own click handler: first, previous, next and
            // last in that order.
            builder.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, GetFirstPage));
            builder.AddMarkupContent(10, "<path stroke-linecap=\"round\" stroke-linejoin=\"round\" d=\"M11 19l-7-7 7-7m8 14l-7-7 7-7\"></path>");
            builder.CloseElement();

            builder.AddMarkupContent(11, "\r\n\r\n    ");

            builder.OpenElement(12, "svg");
            builder.AddAttribute(13, "xmlns", "http://www.w3.org/2000/svg");
            builder.AddAttribute(14, "class", "tw-h-4 tw-w-4 tw-cursor-pointer hover:tw-opacity-50");
            builder.AddAttribute(15, "fill", "none");
            builder.AddAttribute(16, "viewBox", "0 0 24 24");
            builder.AddAttribute(17, "stroke", "currentColor");
            builder.AddAttribute(18, "stroke-width", "2");
            builder.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, GetPreviousPage));
            builder.AddMarkupContent(20, "<path stroke-linecap=\"round\" stroke-linejoin=\"round\" d=\"M15 19l-7-7 7-7\"></path>");
            builder.CloseElement();

            builder.AddMarkupContent(21, "\r\n    ");

            builder.OpenElement(22, "select");
            // CurrentPage sets the selected option on each render. Changes come back only through
            // onchange, not through two-way binding.
            builder.AddAttribute(23, "value", CurrentPage);
            builder.AddAttribute(24, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, HandlePageSelection));
            builder.AddAttribute(25, "class", "tw-h-6 tw-w-max tw-text-secondary tw-border-secondary tw-border tw-rounded tw-px-3 tw-font-semi-bold");
            // One option per page, valued zero-based and labelled one-based: 3 pages give values
            // 0, 1, 2 labelled 1, 2, 3.
            for (int page = 0; page < PagedRows.Count; page++)
            {
                builder.OpenElement(26, "option");
                builder.AddAttribute(27, "value", page);
                builder.AddContent(28, page + 1);
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.AddMarkupContent(29, "\r\n\r\n    ");

            builder.OpenElement(30, "svg");
            builder.AddAttribute(31, "xmlns", "http://www.w3.org/2000/svg");
            builder.AddAttribute(32, "class", "tw-h-4 tw-w-4 tw-cursor-pointer hover:tw-opacity-50");
            builder.AddAttribute(33, "fill", "none");
            builder.AddAttribute(34, "viewBox", "0 0 24 24");
            builder.AddAttribute(35, "stroke", "currentColor");
            builder.AddAttribute(36, "stroke-width", "2");
            builder.AddAttribute(37, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, GetNextPage));
            builder.AddMarkupContent(38, "<path stroke-linecap=\"round\" stroke-linejoin=\"round\" d=\"M9 5l7 7-7 7\"></path>");
            builder.CloseElement();

            builder.AddMarkupContent(39, "\r\n\r\n    ");

            builder.OpenElement(40, "svg");
            builder.AddAttribute(41, "xmlns", "http://www.w3.org/2000/svg");
            builder.AddAttribute(42, "class", "tw-h-4 tw-w-4 tw-cursor-pointer hover:tw-opacity-50");
            builder.AddAttribute(43, "fill", "none");
            builder.AddAttribute(44, "viewBox", "0 0 24 24");
            builder.AddAttribute(45, "stroke", "currentColor");
            builder.AddAttribute(46, "stroke-width", "2");
            builder.AddAttribute(47, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, GetLastPage));
            builder.AddMarkupContent(48, "<path stroke-linecap=\"round\" stroke-linejoin=\"round\" d=\"M13 5l7 7-7 7M5 5l7 7-7 7\"></path>");
            builder.CloseElement();

            builder.CloseElement();
        }
    }
}
