using System;
using System.IO;
using valdetor.DatabaseRepository;

namespace valdetor.Studio.Shared.Components.Notebook
{
    public class NotebookTemplatesHelper
    {
        /// <summary>
        /// Gets the directory where notebook template files (.tmz) are stored.
        /// Creates the directory if it doesn't exist.
        /// </summary>
        public static string TemplatesDirectory
        {
            get
            {
                var dir = Path.Combine(WwwRoot, "templates");
                // CreateDirectory does nothing when the folder exists, so every read of this
                // property is idempotent but touches the filesystem.
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        /// <summary>
        /// Gets the directory where notebook template thumbnail images (.jpg) are stored.
        /// Creates the directory if it doesn't exist.
        /// </summary>
        public static string ThumbnailsDirectory
        {
            get
            {
                var dir = Path.Combine(TemplatesDirectory, "thumbnails");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        public static string GlobalTemplateDirectory

        {
            get
            {
                var dir = Path.Combine(TemplatesDirectory, "templatefiles");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        /// <summary>
        /// Gets the full filesystem path for a notebook template file by its ID.
        /// </summary>
        /// <param name="templateId">The notebook template unique identifier</param>
        /// <returns>Full path to the .tmz file</returns>
        public static string GetGlobalTemplateFilename(Guid templateId)
        {
            return Path.Combine(GlobalTemplateDirectory, $"{templateId}.tmz");
        }

        /// <summary>
        /// Gets the full filesystem path for a notebook template thumbnail by its ID.
        /// </summary>
        /// <param name="templateId">The notebook template unique identifier</param>
        /// <returns>Full path to the .jpg thumbnail file</returns>
        public static string GetThumbnailFilename(Guid templateId)
        {
            return Path.Combine(ThumbnailsDirectory, $"{templateId}.jpg");
        }

        /// <summary>
        /// Must be set before any directory property is read; while empty, the folders resolve
        /// relative to the process working directory.
        /// </summary>
        public static string WwwRoot { get; set; } = string.Empty;

        /// <summary>
        /// Gets the URL path to the thumbnail image for a notebook template.
        /// If the file doesn't exist on disk, attempts to load from database and write to disk.
        /// </summary>
        public static string GetImageUrl(string baseUri, Guid? notebookTemplateId)
        {
            // baseUri is joined without a separator, so it must end with "/".
            string defaultUrl = baseUri + "_content/valdetor.Studio.Shared/images/empty-thumbnail.jpg";
            if (!notebookTemplateId.HasValue)
            {
                return defaultUrl;
            }

            string filename = GetThumbnailFilename(notebookTemplateId.Value);
            // Reaching the database only on a missing file means a restored thumbnail is read from
            // disk on later calls.
            if (filename == null || !System.IO.File.Exists(filename))
            {
                // Try to load thumbnail from database
                try
                {
                    var db = new ValdetorDbService();
                    db.InitFullPermissions(null);
                    var template = db.Database.NotebookTemplates.GetTemplateById(notebookTemplateId.Value);
                    // An empty or absent image is treated like a missing template, so no zero-byte
                    // file is written and the default is returned.
                    if (template?.ThumbnailImage != null && template.ThumbnailImage.Length > 0)
                    {
                        System.IO.File.WriteAllBytes(filename, template.ThumbnailImage);
                        // The ticks query value changes on every restore, so a browser that cached
                        // the default image or an older copy under this path fetches the newly
                        // written file.
                        return $"{baseUri}templates/thumbnails/{notebookTemplateId}.jpg?v={DateTime.UtcNow.Ticks}";
                    }
                }
                catch (Exception)
                {
                    // Ignore database errors, fall back to default
                }
                return defaultUrl;
            }
            // The trailing "?" with no version keeps the URL identical across calls, so browsers
            // may serve a cached copy of a file already on disk.
            return $"{baseUri}templates/thumbnails/{notebookTemplateId}.jpg?";
        }
    }
}
