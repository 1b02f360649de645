/*
 * Holds one attachment as a file name plus its raw bytes.
 */
namespace valdetor.Email.Models
{
    public class EmailAttachment
    {
        public required string Filename { get; set; }
        public required byte[] Data { get; set; }
    }
}
