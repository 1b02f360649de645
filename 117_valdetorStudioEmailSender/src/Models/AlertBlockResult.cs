/*
 * Holds an alert block's outcome with its tenant, investigation and target email groups, and
 * builds a link to the block inside its notebook.
 */
using System.Text.Json.Serialization;
using valdetor.Engine.Blocks;
using valdetor.Email.Dto;
using System.Collections.Generic;

namespace valdetor.Studio.EmailSender.Models
{
    internal class AlertBlockResult
    {
        public AlertBlockResult()
        {
            EmailGroups = new List<EmailGroup>();
        }

        public string TenantName { get; set; }

        public ValdetorInvestigation Investigation { get; set; }

        public bool IsValdetorOnly { get; set; }

        public ValdetorNotebook Notebook
        {
            get
            {
                if (Block == null)
                    return null;
                return Block.Notebook;
            }
        }

        public AlertBlock Block { get; set; }

        public List<EmailGroup> EmailGroups { get; set; }
        public string BaseUrl { get; set; }

        /// <summary>
        /// Returns marker text instead of a link when Block or its Notebook is missing. BaseUrl is
        /// joined directly to "analysis/", so it needs its own trailing slash.
        /// </summary>
        public string GetUrl()
        {
            if (Block == null)
                return "No Block";
            if (Notebook == null)
                return "No Notebook";
            return $"{BaseUrl}analysis/{Notebook.NotebookId}/block/{Block.BlockId}";
        }
    }
}
