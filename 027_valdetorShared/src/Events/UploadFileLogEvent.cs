/*
 * Event payload describing an uploaded file by its name, size, upload time, base path, input types
 * and button text.
 */
using System;

namespace valdetor.Shared.Events;

public class UploadFileLogEvent
{
    public UploadFileLogEvent()
    { }

    public string FileName { get; set; }

    public string InputReturnType { get; set; }

    public string FileInputType { get; set; }

    /// <summary>
    /// Size is held as a string, not as a number of bytes.
    /// </summary>
    public string Size { get; set; }

    public DateTime UploadDate { get; set; }

    public string BasePath { get; set; }

    public string ButtonText { get; set; }
}
