/*
 * Bundles a content stream with its content type and size, all set through the constructor.
 */
using System.IO;

namespace valdetor.Services.AzureBlobService
{
    public class BlobInfo
    {
        public Stream Content { get; private set; }

        public BlobInfo( Stream content, string contentType, long size)
        {
            Content = content;
            ContentType = contentType;
            Size = size;
        }

        /// <summary>
        /// Unlike Content and ContentType, Size has a public setter, so callers can overwrite the
        /// constructor's value.
        /// </summary>
        public long Size
        {
            get;
            set;
        }

        public string ContentType { get; private set;}
    }
}
