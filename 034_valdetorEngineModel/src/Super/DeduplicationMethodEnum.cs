/*
 * Chooses between two deduplication methods, numbered 1 and 2, with no zero member.
 */
namespace valdetor.Engine.Model.Super
{
    public enum DeduplicationMethodEnum
    {
        DirectlyFollowsDeduplication = 1,
        GlobalDeduplication = 2
    }
}
