/*
 * Renders a model-registry panel as a Blazor component that builds its render tree in code rather
 * than in markup. BuildRenderTree lays out a header, a filter row and a two-column card grid. Each
 * part comes from a private builder method wrapped in its own region. The grid walks a fixed
 * static list of ModelCard records. Fixed labels come from the injected localizer, while each
 * card's name, version, status, type and metric value are written as the raw strings in its
 * record, so every render yields the same tree apart from the localized text.
 */
using System.Collections.Generic;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using valdetor.Studio.Shared.Resources;

namespace valdetor.Studio.Shared.Pages.AIStudio.Sections.Models
{
    public class ModelRegistrySection : ComponentBase
    {
        /// <summary>
        /// Base class string shared by both dropdowns and, after an edit in BuildFilters, by the
        /// search box; the Replace there looks for the exact "tw-px-3" token, so renaming that
        /// token here changes the search box's width.
        /// </summary>
        private const string SelectClass = "tw-px-3 tw-py-2 tw-rounded-lg tw-border tw-border-headertext/20 tw-bg-background tw-text-sm tw-text-headertext";
        /// <summary>
        /// Applied to the outer element of every card built in BuildModelCard.
        /// </summary>
        private const string CardClass = "tw-p-4 tw-rounded-lg tw-border tw-border-headertext/10 tw-bg-containerwrapper hover:tw-border-primary/30 tw-transition-colors";
        /// <summary>
        /// Passed as a record's MetricClass; each entry below picks SuccessMetric or NeutralMetric
        /// for its metric value explicitly.
        /// </summary>
        private const string SuccessMetric = "tw-font-medium tw-text-success";
        private const string NeutralMetric = "tw-font-medium tw-text-headertext";

        /// <summary>
        /// Static data shared by all instances of the component. Its order is the order the cards
        /// fill the grid, left to right across two columns, so these six entries make three rows.
        /// MetricKey holds a localizer key rather than display text, while Status and Type are
        /// shown exactly as written.
        /// </summary>
        private static readonly IReadOnlyList<ModelCard> SampleModels = new[]
        {
            new ModelCard("SLA Breach Predictor", "v2.4", "tw-bg-primary/10", "fas fa-brain tw-text-primary",
                "DEPLOYED", "tw-bg-success/20 tw-text-success", "Classification",
                "Prediction.Accuracy", "87.3%", SuccessMetric, "Feb 10, 2026"),
            new ModelCard("Next Activity Model", "v1.8", "tw-bg-success/10", "fas fa-shoe-prints tw-text-success",
                "DEPLOYED", "tw-bg-success/20 tw-text-success", "Classification",
                "Prediction.Accuracy", "82.1%", SuccessMetric, "Feb 5, 2026"),
            new ModelCard("Duration Estimator", "v3.1", "tw-bg-warning/10", "fas fa-clock tw-text-warning",
                "DEPLOYED", "tw-bg-success/20 tw-text-success", "Regression",
                "AIStudio.ModelRegistry.MAE", "4.2 hours", NeutralMetric, "Feb 8, 2026"),
            new ModelCard("Cost Predictor", "v1.2", "tw-bg-primary/10", "fas fa-dollar-sign tw-text-primary",
                "STAGING", "tw-bg-warning/20 tw-text-warning", "Regression",
                "AIStudio.ModelRegistry.MAE", "$127", NeutralMetric, "Feb 11, 2026"),
            new ModelCard("Risk Scorer", "v2.0", "tw-bg-danger/10", "fas fa-shield-alt tw-text-danger",
                "DEPLOYED", "tw-bg-success/20 tw-text-success", "Classification",
                "Prediction.Accuracy", "89.5%", SuccessMetric, "Feb 1, 2026"),
            new ModelCard("Resource Optimizer", "v1.0", "tw-bg-headertext/10", "fas fa-users tw-text-headertext/50",
                "ARCHIVED", "tw-bg-headertext/20 tw-text-headertext", "Classification",
                "Prediction.Accuracy", "76.2%", NeutralMetric, "Jan 15, 2026"),
        };

        /// <summary>
        /// Filled by dependency injection before the first render; the default! only silences the
        /// nullable warning.
        /// </summary>
        [Inject]
        private IStringLocalizer<SharedResources> L { get; set; } = default!;

        /// <summary>
        /// Each child builder runs inside its own region so it can number its frames from zero
        /// without clashing with the numbers used here; diffing matches frames by these literal
        /// sequence numbers, so they must stay the same for the same frame on every render.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-flex tw-flex-col tw-h-full tw-p-6 tw-space-y-6");

            builder.OpenRegion(2);
            BuildHeader(builder);
            builder.CloseRegion();

            builder.OpenRegion(3);
            BuildFilters(builder);
            builder.CloseRegion();

            builder.OpenRegion(4);
            BuildModelList(builder);
            builder.CloseRegion();

            // Closes the root div opened at sequence 0; every OpenElement must be matched by a
            // CloseElement, or the tree is malformed.
            builder.CloseElement();
        }

        /// <summary>
        /// Builds a row with the icon and title block on the left and the register button on the
        /// right, pushed apart by justify-between.
        /// </summary>
        private void BuildHeader(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-flex tw-items-center tw-justify-between");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "tw-flex tw-items-center tw-space-x-3");

            // BuildIconBox also starts numbering at 0, so it needs a region of its own here.
            builder.OpenRegion(4);
            BuildIconBox(builder, "tw-bg-primary/10", "fas fa-box tw-text-lg tw-text-primary");
            builder.CloseRegion();

            builder.OpenElement(5, "div");
            builder.OpenElement(6, "h2");
            builder.AddAttribute(7, "class", "tw-text-lg tw-font-semibold tw-text-headertext");
            builder.AddContent(8, L["AIStudio.ModelRegistry.Title"].Value);
            builder.CloseElement();
            builder.OpenElement(9, "p");
            builder.AddAttribute(10, "class", "tw-text-sm tw-text-bodytext");
            builder.AddContent(11, L["AIStudio.ModelRegistry.Subtitle"].Value);
            builder.CloseElement();
            builder.CloseElement();

            // Closes the left group opened at sequence 2, which makes the following button a
            // sibling of that group inside the header row.
            builder.CloseElement();

            builder.OpenElement(12, "button");
            builder.AddAttribute(13, "class", "tw-px-4 tw-py-2 tw-bg-primary tw-text-white tw-rounded-lg tw-text-sm tw-font-medium hover:tw-bg-primary/90");
            // Markup content is inserted as raw HTML, unlike AddContent, which encodes text, so
            // only constant markup like this icon tag belongs here.
            builder.AddMarkupContent(14, "<i class=\"fas fa-plus tw-mr-2\"></i>");
            builder.AddContent(15, L["AIStudio.ModelRegistry.RegisterModel"].Value);
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Lays out two dropdowns and a search input in one row; the input's wrapper has flex-1, so
        /// it takes whatever width the dropdowns leave.
        /// </summary>
        private void BuildFilters(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-flex tw-items-center tw-space-x-4");

            builder.OpenRegion(2);
            // The first argument becomes the first option, which the browser shows as selected
            // because no option carries a selected attribute.
            BuildSelect(builder, "All Types", "Classification", "Regression");
            builder.CloseRegion();

            builder.OpenRegion(3);
            BuildSelect(builder, "All Status", "Deployed", "Staging", "Archived");
            builder.CloseRegion();

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "tw-flex-1");
            builder.OpenElement(6, "input");
            builder.AddAttribute(7, "type", "text");
            builder.AddAttribute(8, "placeholder", L["AIStudio.ModelRegistry.SearchModels"].Value);
            // Replace swaps the single "tw-px-3" in SelectClass, giving "tw-w-full tw-px-3 tw-py-2
            // …", so the input spans its wrapper, and then appends the placeholder colour class.
            builder.AddAttribute(9, "class", SelectClass.Replace("tw-px-3", "tw-w-full tw-px-3") + " placeholder:tw-text-bodytext");
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Emits one select with an option for each argument, in argument order; called with no
        /// arguments, it renders an empty select.
        /// </summary>
        private static void BuildSelect(RenderTreeBuilder builder, params string[] options)
        {
            builder.OpenElement(0, "select");
            builder.AddAttribute(1, "class", SelectClass);
            // Every option reuses sequence numbers 2 and 3, so options are matched by position;
            // inserting or removing one in the middle makes the diff rewrite each later option
            // instead of moving it.
            foreach (var option in options)
            {
                builder.OpenElement(2, "option");
                builder.AddContent(3, option);
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        private void BuildModelList(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-flex-1 tw-overflow-auto");
            // The count text is constant markup, written the same way on every render.
            builder.AddMarkupContent(2, "<div class=\"tw-text-sm tw-text-bodytext tw-mb-3\">12 models registered</div>");

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "tw-grid tw-grid-cols-2 tw-gap-4");
            // Each card gets region 5 so that BuildModelCard can restart its numbering at 0; as
            // with the options, cards have no keys and are matched by their position in
            // SampleModels.
            foreach (var model in SampleModels)
            {
                builder.OpenRegion(5);
                BuildModelCard(builder, model);
                builder.CloseRegion();
            }
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Builds one card: a top row with the icon, name, version and status badge, then three
        /// label/value rows, then the View and Compare buttons.
        /// </summary>
        private void BuildModelCard(RenderTreeBuilder builder, ModelCard model)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", CardClass);

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "tw-flex tw-items-start tw-justify-between tw-mb-3");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "tw-flex tw-items-center tw-space-x-3");

            builder.OpenRegion(6);
            BuildIconBox(builder, model.IconBackground, model.Icon);
            builder.CloseRegion();

            builder.OpenElement(7, "div");
            builder.OpenElement(8, "h4");
            builder.AddAttribute(9, "class", "tw-font-semibold tw-text-headertext");
            builder.AddContent(10, model.Name);
            builder.CloseElement();
            builder.OpenElement(11, "p");
            builder.AddAttribute(12, "class", "tw-text-xs tw-text-bodytext");
            builder.AddContent(13, model.Version);
            builder.CloseElement();
            builder.CloseElement();

            // Closes the icon-and-title group; the status badge after it sits at the far right of
            // the top row.
            builder.CloseElement();
            builder.OpenElement(14, "span");
            // StatusClass supplies the badge colours between the fixed padding and rounding
            // classes; for example, the staging record yields "tw-px-2 tw-py-0.5 tw-bg-warning/20
            // tw-text-warning tw-rounded tw-text-xs tw-font-medium".
            builder.AddAttribute(15, "class", $"tw-px-2 tw-py-0.5 {model.StatusClass} tw-rounded tw-text-xs tw-font-medium");
            builder.AddContent(16, model.Status);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "tw-space-y-2 tw-text-sm tw-mb-4");
            builder.OpenRegion(19);
            // The label is localized, but model.Type is shown as stored, so "Classification" and
            // "Regression" appear untranslated.
            BuildDetailRow(builder, L["Label.Type"].Value, "tw-text-headertext", model.Type);
            builder.CloseRegion();
            builder.OpenRegion(20);
            // MetricKey is looked up at render time, so classification cards get the
            // "Prediction.Accuracy" label and regression cards the "AIStudio.ModelRegistry.MAE"
            // label, each coloured by its MetricClass.
            BuildDetailRow(builder, L[model.MetricKey].Value, model.MetricClass, model.MetricValue);
            builder.CloseRegion();
            builder.OpenRegion(21);
            BuildDetailRow(builder, L["AIStudio.ModelRegistry.Trained"].Value, "tw-text-headertext", model.Trained);
            builder.CloseRegion();
            builder.CloseElement();

            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "tw-flex tw-space-x-2");
            builder.OpenElement(24, "button");
            builder.AddAttribute(25, "class", "tw-flex-1 tw-px-3 tw-py-1.5 tw-bg-primary tw-text-white tw-rounded tw-text-xs tw-font-medium hover:tw-bg-primary/90");
            builder.AddContent(26, L["AIStudio.ModelRegistry.View"].Value);
            builder.CloseElement();
            builder.OpenElement(27, "button");
            builder.AddAttribute(28, "class", "tw-px-3 tw-py-1.5 tw-border tw-border-headertext/20 tw-text-headertext tw-rounded tw-text-xs hover:tw-bg-headertext/5");
            builder.AddContent(29, L["AIStudio.ModelRegistry.Compare"].Value);
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Draws a fixed-size square with the icon centred in it; background is inserted among the
        /// layout classes, and icon becomes the whole class list of the i element.
        /// </summary>
        private static void BuildIconBox(RenderTreeBuilder builder, string background, string icon)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", $"tw-w-10 tw-h-10 tw-rounded-lg {background} tw-flex tw-items-center tw-justify-center");
            builder.OpenElement(2, "i");
            builder.AddAttribute(3, "class", icon);
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Puts label on the left and value on the right of one row; only the value's class varies,
        /// while the label always uses body-text colouring.
        /// </summary>
        private static void BuildDetailRow(RenderTreeBuilder builder, string label, string valueClass, string value)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-flex tw-justify-between");
            builder.OpenElement(2, "span");
            builder.AddAttribute(3, "class", "tw-text-bodytext");
            builder.AddContent(4, label);
            builder.CloseElement();
            builder.OpenElement(5, "span");
            builder.AddAttribute(6, "class", valueClass);
            builder.AddContent(7, value);
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Immutable positional record with one card's display strings, in the same order as the
        /// constructor calls above; IconBackground, Icon, StatusClass and MetricClass go straight
        /// into class attributes, and MetricKey goes into the localizer.
        /// </summary>
        private sealed record ModelCard(
            string Name,
            string Version,
            string IconBackground,
            string Icon,
            string Status,
            string StatusClass,
            string Type,
            string MetricKey,
            string MetricValue,
            string MetricClass,
            string Trained);
    }
}
