/*
 * Carries one invoice's details alongside the case row it belongs to.
 */
using valdetor.Engine.Model.Super;
using System;

namespace valdetor.Engine.Enrichment.Operators.Apps
{
    public class InvoiceInfo
    {
        public required string CaseId { get; set; }

        public required string InvoiceNumber { get; set; }

        public required string VendorName { get; set; }

        public required float InvoiceAmount { get; set; }

        public required DateTime InvoiceDate { get; set; }

        /// <summary>
        /// The only optional member, left null when there is no due date; every other property must
        /// be set in the object initializer.
        /// </summary>
        public DateTime? DueDate { get; set; }

        public required SuperCaseRow CaseRow { get; set; }
    }
}
