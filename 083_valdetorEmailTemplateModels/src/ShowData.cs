/*
 * Describes one titled table of tenant data with a link, plus row and column caps, for an email
 * template.
 */
using System.Data;

namespace valdetor.Email.TemplateModels
{
    public class ShowData
    {
        public string Title
        {
            get; set;
        }
        public string TenantName
        {
            get; set;
        }

        public DataTable Table
        {
            get; set;
        }

        public string Link
        {
            get; set;
        }

        /// <summary>
        /// Only stored here; nothing in this class applies the limit to Table.
        /// </summary>
        public int MaxRowCount
        {
            get; set;
        }
        public int MaxColumnCount
        {
            get; set;
        }
    }
}
