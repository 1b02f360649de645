/*
 * Holds a rectangle's four sides as settable double coordinates, with nothing requiring Left to
 * stay below Right or Top below Bottom.
 */
namespace valdetor.Super.ProcessMap
{
    /// <summary>
    /// As a record, two instances with equal side values compare equal.
    /// </summary>
    public record ClientRect
    {
        public double Bottom
        {
            get;
            set;
        }

        public double Left
        {
            get;
            set;
        }

        public double Right
        {
            get;
            set;
        }

        public double Top
        {
            get;
            set;
        }
    }
}
