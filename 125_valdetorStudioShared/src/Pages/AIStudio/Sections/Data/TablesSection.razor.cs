/*
 * Renders a tables screen with a header, a list of uploaded CSV table cards on the left and a
 * preview grid on the right, all built from static in-memory arrays. BuildRenderTree lays out the
 * two columns and hands off to RenderHeader, to RenderTableCard once per table and to
 * RenderPreview. Each helper numbers its sequences from zero inside its own region. The only
 * mutable state is _selectedTable. A card click calls SelectTable to set it, and the re-render
 * that follows the event highlights that card and shows its name in the preview title. The preview
 * rows stay the same whatever is selected.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using valdetor.Studio.Shared.Resources;

namespace valdetor.Studio.Shared.Pages.AIStudio.Sections.Data
{
    public class TablesSection : ComponentBase
    {
        /// <summary>
        /// Injected by the framework before the first render, so `null!` only silences the nullable
        /// warning. Every visible label reads `.Value` from it using resource keys.
        /// </summary>
        [Inject] IStringLocalizer<SharedResources> L { get; set; } = null!;
        /// <summary>
        /// Starts equal to the first entry's Name, so that card is highlighted on first render.
        /// Highlighting uses an exact, case-sensitive `==` against a Name.
        /// </summary>
        private string _selectedTable = "Customer_Segments";

        private const string CardClass = "tw-p-4 tw-rounded-lg tw-border tw-border-headertext/10 tw-bg-containerwrapper hover:tw-border-primary/30 tw-cursor-pointer ";
        private const string BodyCellClass = "tw-px-4 tw-py-2 tw-text-bodytext";

        /// <summary>
        /// All values are display-ready strings. Name is both the selection key and the file name
        /// base, with ".csv" appended when rendered. Two entries with the same Name would both be
        /// highlighted together.
        /// </summary>
        private static readonly (string Name, string Summary, string UploadedOn, string Columns, string Links)[] UploadedTables =
        {
            ("Customer_Segments", "1,234 rows - 2.3 MB", "Feb 10, 2026", "5 columns", "Linked to 2 datasets"),
            ("Product_Categories", "456 rows - 0.8 MB", "Feb 8, 2026", "3 columns", "Linked to 1 dataset"),
            ("Region_Mapping", "89 rows - 0.1 MB", "Feb 5, 2026", "4 columns", "Not linked")
        };

        private static readonly string[] PreviewColumns = { "CustomerID", "Segment", "Region", "Tier", "JoinDate" };

        /// <summary>
        /// The same rows are shown whichever table is selected.
        /// </summary>
        private static readonly (string Id, string Segment, string Region, string Tier, string JoinDate)[] PreviewRows =
        {
            ("C001", "Enterprise", "West", "Gold", "2024-01-15"),
            ("C002", "SMB", "East", "Silver", "2024-03-22"),
            ("C003", "Enterprise", "North", "Gold", "2023-11-08"),
            ("C004", "Startup", "West", "Bronze", "2024-06-01"),
            ("C005", "Enterprise", "South", "Gold", "2023-08-19"),
            ("C006", "SMB", "East", "Bronze", "2024-02-14"),
            ("C007", "Startup", "West", "Silver", "2024-04-30")
        };

        /// <summary>
        /// Sequence numbers are fixed literals. The loop reuses 12 for every card, which the diff
        /// engine accepts because each card has an identical structure.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-flex tw-flex-col tw-h-full tw-p-6 tw-space-y-6");

            // A region gives the helper its own sequence scope, so it can restart at 0 without
            // clashing with numbers used here.
            builder.OpenRegion(2);
            RenderHeader(builder);
            builder.CloseRegion();

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "tw-flex tw-flex-1 tw-space-x-6 tw-overflow-hidden");

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "tw-w-1/2 tw-flex tw-flex-col tw-space-y-4");
            builder.OpenElement(7, "h3");
            builder.AddAttribute(8, "class", "tw-text-sm tw-font-semibold tw-text-headertext");
            builder.AddContent(9, L["AIStudio.Tables.UploadedTables"].Value);
            builder.CloseElement();
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "tw-flex-1 tw-overflow-auto tw-space-y-3");
            // Cards are emitted in array order with no key attribute, so diffing matches them by
            // position.
            foreach (var table in UploadedTables)
            {
                builder.OpenRegion(12);
                RenderTableCard(builder, table);
                builder.CloseRegion();
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenRegion(13);
            RenderPreview(builder);
            builder.CloseRegion();

            // Closes the two-column container and then the root div. Every OpenElement above must
            // pair with exactly one CloseElement.
            builder.CloseElement();
            builder.CloseElement();
        }

        private void RenderHeader(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-flex tw-items-center tw-justify-between");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "tw-flex tw-items-center tw-space-x-3");
            // Inserts raw HTML from a constant string.
            builder.AddMarkupContent(4, "<div class=\"tw-w-10 tw-h-10 tw-rounded-lg tw-bg-primary/10 tw-flex tw-items-center tw-justify-center\"><i class=\"fas fa-table tw-text-lg tw-text-primary\"></i></div>");
            builder.OpenElement(5, "div");
            builder.OpenElement(6, "h2");
            builder.AddAttribute(7, "class", "tw-text-lg tw-font-semibold tw-text-headertext");
            builder.AddContent(8, L["AIStudio.Tables.Title"].Value);
            builder.CloseElement();
            builder.OpenElement(9, "p");
            builder.AddAttribute(10, "class", "tw-text-sm tw-text-bodytext");
            builder.AddContent(11, L["AIStudio.Tables.Description"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(12, "button");
            builder.AddAttribute(13, "class", "tw-px-4 tw-py-2 tw-bg-primary tw-text-white tw-rounded-lg tw-text-sm tw-font-medium hover:tw-bg-primary/90 tw-flex tw-items-center tw-space-x-2");
            builder.AddMarkupContent(14, "<i class=\"fas fa-upload\"></i>");
            builder.OpenElement(15, "span");
            builder.AddContent(16, L["AIStudio.Tables.UploadCsv"].Value);
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }

        private void RenderTableCard(RenderTreeBuilder builder, (string Name, string Summary, string UploadedOn, string Columns, string Links) table)
        {
            builder.OpenElement(0, "div");
            // With "Customer_Segments" selected, that card gets CardClass + "tw-border-primary
            // tw-bg-primary/5". The other cards get CardClass alone, ending in a space.
            builder.AddAttribute(1, "class", CardClass + (_selectedTable == table.Name ? "tw-border-primary tw-bg-primary/5" : ""));
            // The lambda captures this iteration's tuple, so each card passes its own Name.
            // Because `this` is the receiver, ComponentBase re-renders after SelectTable returns.
            builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectTable(table.Name)));

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "tw-flex tw-items-start tw-justify-between");
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "tw-flex tw-items-center tw-space-x-3");
            builder.AddMarkupContent(7, "<i class=\"fas fa-file-csv tw-text-lg tw-text-primary/70\"></i>");
            builder.OpenElement(8, "div");
            builder.OpenElement(9, "p");
            builder.AddAttribute(10, "class", "tw-font-medium tw-text-headertext");
            builder.AddContent(11, table.Name + ".csv");
            builder.CloseElement();
            builder.OpenElement(12, "p");
            builder.AddAttribute(13, "class", "tw-text-xs tw-text-bodytext");
            builder.AddContent(14, table.Summary);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(15, "span");
            builder.AddAttribute(16, "class", "tw-text-xs tw-text-headertext-inactive");
            builder.AddContent(17, table.UploadedOn);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "tw-mt-2 tw-flex tw-items-center tw-space-x-4 tw-text-xs tw-text-bodytext");
            builder.OpenElement(20, "span");
            builder.AddMarkupContent(21, "<i class=\"fas fa-columns tw-mr-1\"></i>");
            builder.AddContent(22, table.Columns);
            builder.CloseElement();
            builder.OpenElement(23, "span");
            builder.AddMarkupContent(24, "<i class=\"fas fa-link tw-mr-1\"></i>");
            builder.AddContent(25, table.Links);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", "tw-mt-3 tw-flex tw-space-x-2");
            builder.OpenElement(28, "button");
            builder.AddAttribute(29, "class", "tw-px-2 tw-py-1 tw-text-xs tw-text-primary hover:tw-bg-primary/10 tw-rounded");
            builder.AddContent(30, L["AIStudio.Tables.Preview"].Value);
            builder.CloseElement();
            builder.OpenElement(31, "button");
            builder.AddAttribute(32, "class", "tw-px-2 tw-py-1 tw-text-xs tw-text-bodytext hover:tw-bg-headertext/10 tw-rounded");
            builder.AddContent(33, L["Common.Edit"].Value);
            builder.CloseElement();
            builder.OpenElement(34, "button");
            builder.AddAttribute(35, "class", "tw-px-2 tw-py-1 tw-text-xs tw-text-danger hover:tw-bg-danger/10 tw-rounded");
            builder.AddContent(36, L["AIStudio.Tables.Delete"].Value);
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }

        private void RenderPreview(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-w-1/2 tw-flex tw-flex-col tw-space-y-4");

            builder.OpenElement(2, "h3");
            builder.AddAttribute(3, "class", "tw-text-sm tw-font-semibold tw-text-headertext");
            builder.AddContent(4, L["AIStudio.Tables.TablePreview"].Value);
            builder.AddContent(5, ": ");
            // Falls back to the first table's name if the field is null. The shown code assigns
            // only Names from UploadedTables.
            builder.AddContent(6, _selectedTable ?? "Customer_Segments");
            builder.AddContent(7, ".csv");
            builder.CloseElement();

            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "tw-flex-1 tw-overflow-auto tw-rounded-lg tw-border tw-border-headertext/10");
            builder.OpenElement(10, "table");
            builder.AddAttribute(11, "class", "tw-w-full tw-text-sm");

            builder.OpenElement(12, "thead");
            builder.AddAttribute(13, "class", "tw-bg-containerwrapper tw-sticky tw-top-0");
            builder.OpenElement(14, "tr");
            builder.AddAttribute(15, "class", "tw-border-b tw-border-headertext/10");
            // Each th reuses sequences 16–18, which is valid because every iteration emits the
            // same structure.
            foreach (var column in PreviewColumns)
            {
                builder.OpenElement(16, "th");
                builder.AddAttribute(17, "class", "tw-px-4 tw-py-3 tw-text-left tw-font-medium tw-text-headertext");
                builder.AddContent(18, column);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(19, "tbody");
            builder.AddAttribute(20, "class", "tw-divide-y tw-divide-headertext/5");
            // Each row spends sequences 21–37. AddTextCell takes three consecutive numbers, so its
            // calls step by three (23, 26, 29), the tier cell fills 32–36, and the last cell
            // starts at 37. Overlapping ranges would confuse the diff.
            foreach (var row in PreviewRows)
            {
                builder.OpenElement(21, "tr");
                builder.AddAttribute(22, "class", "hover:tw-bg-headertext/5");
                AddTextCell(builder, 23, row.Id);
                AddTextCell(builder, 26, row.Segment);
                AddTextCell(builder, 29, row.Region);
                builder.OpenElement(32, "td");
                builder.AddAttribute(33, "class", "tw-px-4 tw-py-2");
                builder.OpenElement(34, "span");
                // The badge colour depends on the tier text, for example "Gold" gets the warning
                // colours.
                builder.AddAttribute(35, "class", "tw-px-2 tw-py-0.5 " + TierBadgeClass(row.Tier) + " tw-rounded tw-text-xs");
                builder.AddContent(36, row.Tier);
                builder.CloseElement();
                builder.CloseElement();
                AddTextCell(builder, 37, row.JoinDate);
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(40, "div");
            builder.AddAttribute(41, "class", "tw-text-xs tw-text-headertext-inactive");
            // The format arguments are PreviewRows.Length (7) and the fixed text "1,234". A
            // resource string using {0} and {1} would show 7 and 1,234, whichever table is
            // selected.
            builder.AddContent(42, L["AIStudio.Tables.ShowingRows", PreviewRows.Length, "1,234"].Value);
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Uses `sequence`, `sequence + 1` and `sequence + 2`. Callers must leave a gap of at least
        /// three before the next number they use.
        /// </summary>
        private static void AddTextCell(RenderTreeBuilder builder, int sequence, string text)
        {
            builder.OpenElement(sequence, "td");
            builder.AddAttribute(sequence + 1, "class", BodyCellClass);
            builder.AddContent(sequence + 2, text);
            builder.CloseElement();
        }

        /// <summary>
        /// Matching is exact and case-sensitive. "Bronze", and any other or misspelled tier, falls
        /// through to the orange default.
        /// </summary>
        private static string TierBadgeClass(string tier)
        {
            return tier switch
            {
                "Gold" => "tw-bg-warning/20 tw-text-warning",
                "Silver" => "tw-bg-headertext/20 tw-text-headertext",
                _ => "tw-bg-orange-500/20 tw-text-orange-400"
            };
        }

        /// <summary>
        /// Only stores the name. A name not in UploadedTables still shows in the preview title, but
        /// no card is highlighted.
        /// </summary>
        private void SelectTable(string tableName)
        {
            _selectedTable = tableName;
        }
    }
}
