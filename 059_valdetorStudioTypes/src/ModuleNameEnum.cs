/*
 * Identifies the two modules; values start at 1, so 0 matches neither.
 */
namespace valdetor.Studio.Types;

public enum ModuleNameEnum
{
    cyraNex = 1,
    valdetorDataDesigner = 2,
}
