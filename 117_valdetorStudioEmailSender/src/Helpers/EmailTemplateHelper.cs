/*
 * Turns a model object into HTML by loading a named template from tenant storage and swapping
 * {{PropertyName}} placeholders for the model's property values. GetContentFromTemplate picks the
 * template name, GetHtmlTemplate reads the file, and CompileTemplate fills it in. GeneratePreview
 * does the same filling on template text the caller already holds.
 */
using valdetor.Engine.Storage;
using System;
using System.Linq;
using System.Reflection;
using System.Text;

namespace valdetor.Studio.EmailSender.Helpers
{
    public static class EmailTemplateHelper
    {
        /// <summary>
        /// Reads "valdetor_&lt;name&gt;_Template.html" from the emailtemplates folder. Returns null
        /// for an empty name and throws when storage or the file is missing.
        /// </summary>
        public static string GetHtmlTemplate(string? templateName)
        {
            if (string.IsNullOrEmpty(templateName))
            {
                return null;
            }

            const string filetype = "html";
            string fileName = "valdetor_" + templateName + "_Template." + filetype;
            var path = "emailtemplates";

            var tenantStorage = (valdetor.Engine.Storage.ValdetorStorageHelper.GetTenantStorage());

            if (tenantStorage == null)
            {
                throw new ArgumentNullException("tenantStorage is null");
            }

            var fileContent = tenantStorage.ReadAllBytes(path, fileName);

            if (fileContent == null)
            {
                throw new InvalidOperationException("Failed to read template file: " + fileName);
            }

            // Convert the byte array to a string and return it
            return Encoding.UTF8.GetString(fileContent);
        }

        public static string? GetContentFromTemplate(object templateModel, string? templateName = null)
        {
            // Only a null name falls back to the model's runtime class name, so a model of class
            // WeeklyReport loads valdetor_WeeklyReport_Template.html. An empty string skips the
            // fallback and returns null, and storage or read failures from GetHtmlTemplate
            // propagate.
            if (templateName == null)
            {
                templateName = templateModel.GetType().Name;
            }

            if (string.IsNullOrWhiteSpace(templateName))
            {
                return null;
            }

            var template = GetHtmlTemplate(templateName);

            if (string.IsNullOrWhiteSpace(template))
            {
                return null;
            }

            return CompileTemplate(template, templateModel);
        }

        static string CompileTemplate(string template, object templateModel, string startDelimiter = "{{", string endDelimiter = "}}")
        {
            // Every public instance property becomes a key such as {{Name}}, and null values map
            // to empty text. Replacement is exact and case-sensitive, so placeholders with no
            // matching property stay in the output. A value that itself contains another
            // placeholder may be replaced by a later pass.
            var replacingValues = templateModel.GetType().GetProperties().ToDictionary(
                prop => startDelimiter + prop.Name + endDelimiter,
                prop => prop.GetValue(templateModel)?.ToString() ?? string.Empty
            );
            var sb = new StringBuilder(template);
            foreach (var pair in replacingValues)
            {
                sb.Replace(pair.Key, pair.Value);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Same substitution as CompileTemplate, exposed publicly for callers that already hold the
        /// template text and need no storage read.
        /// </summary>
        public static string GeneratePreview(string template, object templateModel, string startDelimiter = "{{", string endDelimiter = "}}")
        {
            var replacingValues = templateModel.GetType().GetProperties().ToDictionary(
                prop => startDelimiter + prop.Name + endDelimiter,
                prop => prop.GetValue(templateModel)?.ToString() ?? string.Empty
            );
            var sb = new StringBuilder(template);
            foreach (var pair in replacingValues)
            {
                sb.Replace(pair.Key, pair.Value);
            }
            return sb.ToString();
        }
    }
}
