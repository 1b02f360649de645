using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Drawing;

namespace valdetor.Studio.ActionSteps.Utilities
{
    /// <summary>
    /// Generates PowerPoint presentations from existing template files using OpenXML SDK
    /// Template files contain placeholders (with {{}} notation) that get replaced with actual data
    /// </summary>
    public class TemplatePowerPointGenerator
    {
        /// <summary>
        /// Generate PowerPoint from template with values (file-based)
        /// </summary>
        /// <param name="templatePath">Path to the template PPTX file (source)</param>
        /// <param name="outputPath">Path where the output PPTX will be saved</param>
        /// <param name="values">Dictionary of placeholder names and their replacement values</param>
        public void Generate(string templatePath, string outputPath, Dictionary<string, string> values)
        {
            if (!System.IO.File.Exists(templatePath))
            {
                throw new System.IO.FileNotFoundException($"Template file not found: {templatePath}");
            }

            // Copy template file to output location
            System.IO.File.Copy(templatePath, outputPath, true);

            // Open the copied file and replace placeholders
            using (var document = PresentationDocument.Open(outputPath, true))
            {
                if (document.PresentationPart == null)
                {
                    throw new InvalidOperationException("Invalid PowerPoint file: missing PresentationPart");
                }

                // Process each slide
                foreach (var slidePart in document.PresentationPart.SlideParts)
                {
                    ReplaceTextInSlide(slidePart, values);
                }

                document.Save();
            }
        }

        /// <summary>
        /// Generate PowerPoint from template with values (byte array-based)
        /// </summary>
        /// <param name="templatePath">Path to the template .pptx file</param>
        /// <param name="values">Dictionary of placeholder names and their replacement values</param>
        /// <returns>PowerPoint file contents as byte array</returns>
        public byte[] Generate(string templatePath, Dictionary<string, string> values)
        {
            if (!System.IO.File.Exists(templatePath))
            {
                throw new System.IO.FileNotFoundException($"Template file not found: {templatePath}");
            }

            // Load template into memory
            byte[] templateBytes = System.IO.File.ReadAllBytes(templatePath);

            // Process in memory
            using (var memoryStream = new System.IO.MemoryStream())
            {
                // Write template to memory stream
                memoryStream.Write(templateBytes, 0, templateBytes.Length);
                // Rewound so the package reader starts at the beginning of the copied bytes.
                memoryStream.Position = 0;

                // Open for editing
                using (var document = PresentationDocument.Open(memoryStream, true))
                {
                    if (document.PresentationPart == null)
                    {
                        throw new InvalidOperationException("Invalid PowerPoint file: missing PresentationPart");
                    }

                    // Process each slide
                    foreach (var slidePart in document.PresentationPart.SlideParts)
                    {
                        ReplaceTextInSlide(slidePart, values);
                    }

                    document.Save();
                }

                // Read after the document is disposed, so the saved package has been flushed into
                // the stream.
                return memoryStream.ToArray();
            }
        }

        /// <summary>
        /// Replace placeholder text in a slide
        /// Handles placeholders in format {{PlaceholderName}}
        /// Preserves original formatting
        /// </summary>
        private static void ReplaceTextInSlide(SlidePart slidePart, Dictionary<string, string> values)
        {
            if (slidePart.Slide?.CommonSlideData?.ShapeTree == null)
                return;

            // Iterate through all text elements in the slide
            foreach (var shape in slidePart.Slide.Descendants<Text>().ToList())
            {
                if (string.IsNullOrEmpty(shape.Text))
                    continue;

                var originalText = shape.Text;
                bool hasChanges = false;

                // Check each placeholder
                foreach (var placeholder in values)
                {
                    // Interpolation escapes each doubled brace, so a key "Name" becomes the
                    // literal "{{Name}}".
                    var placeholderKey = $"{{{{{placeholder.Key}}}}}";

                    if (originalText.Contains(placeholderKey))
                    {
                        // Replacements apply in dictionary order to the already-replaced text, so
                        // a value that itself contains another key's placeholder may be replaced
                        // again.
                        originalText = originalText.Replace(placeholderKey, placeholder.Value);
                        hasChanges = true;
                    }
                }

                // If we made changes, write the new text back
                if (hasChanges)
                {
                    // The text is written back only on a match, so untouched runs keep their exact
                    // content.
                    shape.Text = originalText;
                }
            }
        }

        /// <summary>
        /// Get list of all placeholder names in the template
        /// </summary>
        public List<string> ListPlaceholders(string templatePath)
        {
            if (!System.IO.File.Exists(templatePath))
            {
                throw new System.IO.FileNotFoundException($"Template file not found: {templatePath}");
            }

            var placeholders = new HashSet<string>();

            using (var document = PresentationDocument.Open(templatePath, false))
            {
                if (document.PresentationPart == null)
                    return placeholders.ToList();

                foreach (var slidePart in document.PresentationPart.SlideParts)
                {
                    if (slidePart.Slide == null)
                        continue;

                    foreach (var text in slidePart.Slide.Descendants<Text>())
                    {
                        if (string.IsNullOrEmpty(text.Text))
                            continue;

                        // Find all {{placeholder}} patterns
                        var  startIndex = 0;
                        while (true)
                        {
                            var openBrace = text.Text.IndexOf("{{", startIndex);
                            if (openBrace < 0) break;

                            // Searches from the opening braces, so the name is whatever lies
                            // between them and the next closing pair. It may be empty or contain
                            // stray braces.
                            var closeBrace = text.Text.IndexOf("}}", openBrace);
                            if (closeBrace < 0) break;

                            var placeholderName = text.Text.Substring(openBrace + 2, closeBrace - openBrace - 2);
                            placeholders.Add(placeholderName);

                            // Scanning resumes past the closing braces, so several placeholders in
                            // one run are all found.
                            startIndex = closeBrace + 2;
                        }
                    }
                }
            }

            // The set removes duplicates across slides, and the result is sorted ordinally by the
            // current culture's default comparer.
            return placeholders.OrderBy(p => p).ToList();
        }
    }
}
