/*
 * Pairs a display name with a value of any type.
 */
namespace valdetor.Shared.Models;

public class DropDownDataObject
{
    public string Name { get; set; }
    public object Value { get; set; }
}
