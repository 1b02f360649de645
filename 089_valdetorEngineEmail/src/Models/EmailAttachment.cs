/*
 * Pairs an attachment's file name with its raw bytes; both must be set when the object is created.
 */
namespace valdetor.Engine.Email.Models
{
    public class EmailAttachment
    {
        public required string Filename
        {
            get;
            set;
        }

        public required byte[] Data
        {
            get;
            set;
        }
    }
}
