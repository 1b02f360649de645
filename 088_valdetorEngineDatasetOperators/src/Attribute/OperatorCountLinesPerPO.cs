/*
 * Adds a derived integer case column holding, for each case, how many cases share its
 * purchase-order value. Cases are grouped by the value in POColumnName, and each group's size is
 * written to every case in it. Cases with a null purchase-order value are left out of the
 * grouping.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Types;

namespace valdetor.Engine.DatasetOperators.Attribute
{
    public class OperatorCountLinesPerPO : IEnrichmentOperator
    {
        public string POColumnName { get; set; }

        public string NewAttributeName { get; set; }

        public string OperatorName => GetType().Name;

        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            var caseView = log.CaseView;

            log.CaseTable.AddColumnLater(NewAttributeName, TypeEnum.Int32, false, SuperColumnType.Derived,
                null, null, NewAttributeName, DisplayFormatEnum.Unknown);

            // ToArray fixes the groups before any value is written; for example, three cases with
            // PO "A" and two with "B" get 3 and 2, and a case with a null PO gets no value.
            var result = caseView.Rows.Select(c => new {c, PONumber = c.GetValue(POColumnName)})
                .Where(c => c.PONumber != null).GroupBy(c => new {purchaseOrder = c.PONumber}, c => c.c,
                    (key, grp) => new {key, grp}).ToArray();
            foreach (var x in result)
            {
                var qty = x.grp.Count();
                foreach (var r in x.grp)
                {
                    r.SetValue(NewAttributeName, qty);
                }
            }

            return log;
        }

        public bool IsAlreadyCalculated(SuperLog log)
        {
            return log.CaseTable.HasColumn(NewAttributeName);
        }

        /// <summary>
        /// Fields absent from the JSON overwrite the current settings with null.
        /// </summary>
        public void LoadSettingsFromText(string text)
        {
            OperatorCountLinesPerPO deserialized = JsonConvert.DeserializeObject<OperatorCountLinesPerPO>(text);
            POColumnName = deserialized.POColumnName;
            NewAttributeName = deserialized.NewAttributeName;
        }

        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }
    }
}
