using System.Drawing;
using System.Text;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using valdetor.Shared.Helpers;

namespace valdetor.Shared.Components.VariantList
{
    /// <summary>
    /// Shows an activity sequence as a row of coloured badges, each with its details as a tooltip.
    /// A click on a badge reports the activity name.
    /// </summary>
    public class ActivityBadgeSequence : ComponentBase
    {
        [Parameter] public ActivityBadgeItem[] ProcessedActivities { get; set; }

        /// <summary>
        /// Badge colour by activity name; activities without one get the default badge style.
        /// </summary>
        [Parameter] public Dictionary<string, Color> ActivityColors { get; set; }

        /// <summary>
        /// Shows the names in the badges; otherwise only their initials.
        /// </summary>
        [Parameter] public bool ShowActivityNames { get; set; } = true;

        /// <summary>
        /// Name to show for an activity; the item's display name or its activity name without it.
        /// </summary>
        [Parameter] public Func<string, string> GetDisplayName { get; set; }

        /// <summary>
        /// At most this many badges; the rest are counted in a last "+n" badge. Null shows all.
        /// </summary>
        [Parameter] public int? MaxVisible { get; set; }

        [Parameter] public EventCallback<string> OnActivityClick { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            var items = ProcessedActivities ?? Array.Empty<ActivityBadgeItem>();
            var visible = MaxVisible.HasValue ? items.Take(Math.Max(0, MaxVisible.Value)).ToArray() : items;

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-flex tw-flex-wrap tw-gap-1 tw-items-center");
            foreach (var item in visible)
            {
                var name = NameOf(item);
                builder.OpenElement(2, "span");
                builder.SetKey(item);
                builder.AddAttribute(3, "class", "tw-rounded tw-px-2 tw-py-0.5 tw-text-xs tw-cursor-pointer activity-badge");
                if (ActivityColors != null && item.ActivityName != null && ActivityColors.TryGetValue(item.ActivityName, out var color))
                {
                    builder.AddAttribute(4, "style", $"background-color:{ColorTranslator.ToHtml(color)};color:{TextColor(color)}");
                }
                builder.AddAttribute(5, "title", Tooltip(item, name));
                builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnActivityClick.InvokeAsync(item.ActivityName)));
                builder.AddContent(7, ShowActivityNames ? name : GetInitialsHelper.GenerateInitials(name));
                if (item.Count > 1)
                {
                    builder.AddContent(8, $" ×{item.Count}");
                }
                builder.CloseElement();
            }

            if (visible.Length < items.Length)
            {
                builder.OpenElement(9, "span");
                builder.AddAttribute(10, "class", "tw-px-1 tw-text-xs tw-text-headertext-inactive");
                builder.AddContent(11, $"+{items.Length - visible.Length}");
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        private string NameOf(ActivityBadgeItem item)
        {
            if (GetDisplayName != null)
            {
                return GetDisplayName(item.ActivityName);
            }
            return item.DisplayName ?? item.ActivityName;
        }

        private static string Tooltip(ActivityBadgeItem item, string name)
        {
            var text = new StringBuilder($"{item.Position}. {name}");
            if (!string.IsNullOrEmpty(item.Description)) text.Append('\n').Append(item.Description);
            if (item.Count > 1) text.Append($"\n{item.Count} consecutive events");
            if (item.StartTime.HasValue) text.Append($"\nStart: {item.StartTime:g}");
            if (item.EndTime.HasValue) text.Append($"\nEnd: {item.EndTime:g}");
            if (item.Duration.HasValue) text.Append($"\nDuration: {TimeSpanFormatHelper.FormatTimeSpanValue(item.Duration.Value)}");
            return text.ToString();
        }

        // Dark text on light badges, white on dark ones.
        private static string TextColor(Color color) => (color.R * 299 + color.G * 587 + color.B * 114) / 1000 >= 128 ? "#000" : "#fff";
    }
}
