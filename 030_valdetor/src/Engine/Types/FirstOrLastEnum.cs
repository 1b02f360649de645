/*
 * Chooses first, last or any activity; zero, the default, names no member.
 */
namespace valdetor.Engine.Types
{
    public enum FirstOrLastEnum
    {
        First = 1,
        Last = 2,
        AnyActivity = 3
    }
}
