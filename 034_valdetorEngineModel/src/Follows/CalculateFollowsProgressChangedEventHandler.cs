/*
 * Declares the progress callback signature, which receives a percentage as an integer.
 */
namespace valdetor.Engine.Model.Follows
{
    public delegate void CalculateFollowsProgressChangedEventHandler(int percent);
}
