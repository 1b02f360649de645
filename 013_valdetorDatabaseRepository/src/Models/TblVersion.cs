/*
 * Holds a single integer version number.
 */
namespace valdetor.DatabaseRepository.Models
{
    public class TblVersion
    {
        public int Version { get; set; }

        public TblVersion()
        {
        }
    }
}
