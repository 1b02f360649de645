/*
 * Event payload carrying one variant's text in VariantFullString.
 */
namespace valdetor.Shared.Events;
public class UpdateVariantInfoEvent
{
    public string VariantFullString { get; set; }
}
