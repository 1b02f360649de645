/*
 * A record holding string lists to copy, delete and delete as folders, plus a count of unchanged
 * items.
 */
namespace welmeTro.Helpers;

/// <summary>
/// Record equality compares each list with its own Equals, so two plans with the same items may not
/// be equal.
/// </summary>
public sealed record SyncPlan(
    IReadOnlyList<string> Copy,
    IReadOnlyList<string> Delete,
    IReadOnlyList<string> DeleteFolders,
    int Unchanged );
