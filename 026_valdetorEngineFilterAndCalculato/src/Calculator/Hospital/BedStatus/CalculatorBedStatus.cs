/*
 * Builds a table of the beds and chairs in one zone from a JSON list held in the class itself.
 * Calculate parses the embedded _jsonText on each call into anonymously typed records and keeps
 * those whose Zone equals the Zone property exactly. It turns each kept record into a
 * BedStatusItem and a matching DataTable row. Zone is the only state the methods share: it is set
 * directly or by LoadSettingsFromText, checked by ValidateAndSuggest and echoed by ToEnglish. The
 * case view, where one is passed, is never read, so results depend only on Zone and the embedded
 * text.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model.Super;
using Newtonsoft.Json;

namespace valdetor.Engine.FilterAndCalculator.Calculator.Hospital.BedStatus
{
    /// <summary>
    /// Its only public setting is Zone; the records it reports come from the private _jsonText
    /// field, so every instance sees the same data.
    /// </summary>
    public class CalculatorBedStatus : CalculatorBase, ICalculator<CalculatorBedStatusOutput>
    {
        /// <summary>
        /// Compared with each record's Zone key by exact, case-sensitive string equality, so "Zone
        /// 1" matches the first fourteen records while "zone 1" or "Zone 1 " matches none.
        /// Calculate does not reject a null or unknown value; it just yields no rows.
        /// </summary>
        public string Zone { get; set; }


        #region NLG

        /// <summary>
        /// The case view is ignored. A null Zone renders as nothing in the interpolated string,
        /// giving "show the bed status of zone " with a trailing space.
        /// </summary>
        public string ToEnglish(SuperCaseView caseView)
        {
            return $"show the bed status of zone {Zone}";
        }

        /// <summary>
        /// Zone is the only setting and must be set.
        /// </summary>
        public ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
        {
            // Only null and "" are rejected; a blank such as " " or a zone absent from the data,
            // such as "Zone 8", passes here and later produces an empty table.
            if (string.IsNullOrEmpty(Zone))
                return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.InvalidSettings, "Zone cannot be empty");

            return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.Success);
        }

        /// <summary>
        /// The output does not depend on the case view, so every view is valid.
        /// </summary>
        public CalculatorResult IsCaseViewValid(SuperCaseView caseView)
        {
            // Zone is not consulted here either, so an empty Zone still returns Success;
            // ValidateAndSuggest is the check that catches it.
            return new CalculatorResult(BlockResultTypeEnum.Success);
        }

        #endregion

        #region calculate logic

        /// <summary>
        /// Runs synchronously in four steps: parse the embedded JSON, filter by Zone, map to
        /// BedStatusItem, then copy the items into a DataTable. The text is parsed afresh on every
        /// call and nothing is cached between calls.
        /// </summary>
        public CalculatorBedStatusOutput Calculate(SuperCaseView caseView)
        {
            // Create an object as a template to deserialize
            var template = new[]
            {
                new
                {
                    // Only the template's type matters: the anonymous type's property names and
                    // types tell the deserializer which JSON keys to read and how, and these
                    // values are discarded. Number = 0 makes Number an int, so a fractional or
                    // out-of-range number in the text would make deserialization throw.
                    Zone = "",
                    Number = 0,
                    Type = "",
                    Stage = "",
                    Status = "",
                    Color = "",
                    Size = ""
                }
            };


            //filter result by zone
            var result = System.Text.Json.JsonSerializer.Deserialize(_jsonText,
                template.GetType()) as object[];

            // Deserialize returns the anonymous array typed as object, and the as cast to object[]
            // succeeds through array covariance because the element type is a reference type.
            // Members are read through dynamic because the anonymous type has no name to cast to.
            // Where keeps the JSON order, so for Zone "Zone 9" the sequence is 901, 902, 903, 904,
            // 941, 942.
            var filteredResult = result.Where(item =>
                ((dynamic)item).Zone == Zone);

            // Kept as a list so the same items can both fill the table and be returned as
            // BedStatusItems.
            List<BedStatusItem> bedStatusItems = new List<BedStatusItem>();
            // filteredResult is lazy, so the dynamic Zone comparison runs as this loop enumerates
            // it.
            foreach (dynamic obj in filteredResult)
            {
                // Number is an int in the template, so ToString turns 101 into the bed name "101";
                // the other members are already strings.
                string bedName = obj.Number.ToString();
                string bedStatus = obj.Status;
                string bedType = obj.Type;
                string hexColor = obj.Color;
                // Bed records in the data carry no Size key, so for them size is the string
                // default, null, and only the Chair records supply "80%".
                string size = obj.Size;

                // Arguments go in the order name, status, type, color, size, and the table row
                // below uses the same order.
                BedStatusItem bedStatusItem = new BedStatusItem(bedName, bedStatus, bedType, hexColor, size);
                bedStatusItems.Add(bedStatusItem);
            }

            // The table has no name or primary key, so two records with the same number would
            // appear as two separate rows.
            DataTable dataTable = new DataTable();

            // Define columns in DataTable
            dataTable.Columns.Add("Bed Name", typeof(string));
            dataTable.Columns.Add("Bed Status", typeof(string));
            dataTable.Columns.Add("Bed Type", typeof(string));
            dataTable.Columns.Add("Color", typeof(string));
            dataTable.Columns.Add("Size", typeof(string));

            // Populate DataTable with values from BedStatusItems
            foreach (BedStatusItem item in bedStatusItems)
            {
                // Values are positional, so they must stay in the same order as the five columns
                // above. An empty filter result leaves the table with its columns and zero rows.
                dataTable.Rows.Add(item.BedName, item.BedStatus, item.BedType, item.hexColor, item.size);
            }

            // Reported once, at 100, after all work is done; with no subscriber the
            // null-conditional call does nothing.
            ProgressEvent?.Invoke(100);

            // Both members carry the same records in the same order, once as table rows and once
            // as BedStatusItem objects, and Tables holds exactly one table.
            return new CalculatorBedStatusOutput { Tables = new DataTable[] { dataTable }, BedStatusItems = bedStatusItems };
        }

        #endregion

        #region Standard Methods

        /// <summary>
        /// Raised only by Calculate, and only with the value 100.
        /// </summary>
        public event CalculateProgressChangedEventHandler ProgressEvent;

        public void LoadSettingsFromText(string text)
        {
            // Newtonsoft builds a separate CalculatorBedStatus from the text, and only its Zone is
            // copied back, so any other keys in the text have no effect.
            var temp = JsonConvert.DeserializeObject<CalculatorBedStatus>(text);
            // If the text deserializes to null, as the JSON literal null does, Zone keeps its
            // current value.
            if (temp != null)
            {
                // A missing Zone key in otherwise valid text still overwrites Zone with null,
                // because the temporary instance starts with Zone unset.
                Zone = temp.Zone;
            }
        }

        public string SaveSettingsToString()
        {
            // Serializes the whole instance through ValdetorJson; when that text is read back,
            // LoadSettingsFromText restores only Zone.
            return ValdetorJson.SerializeObject(this);
        }

        #endregion

        /// <summary>
        /// The only data source for Calculate: a JSON array whose key names must match the
        /// template's property names, which System.Text.Json compares case-sensitively by default.
        /// The Zone values here are the exact strings the Zone property must equal to select
        /// records. Keys the template does not declare are skipped, and declared keys that are
        /// absent come through as default values.
        /// </summary>
        private string _jsonText = @"
[
  {
    ""Zone"": ""Zone 1"",
    ""Number"": 101,
    ""Type"": ""Bed"",
    ""Stage"": ""In Treatment"",
    ""Status"": ""On Time"",
    ""Color"": ""#7f838e""
  },
  {
    ""Zone"": ""Zone 1"",
    ""Number"": 102,
    ""Type"": ""Bed"",
    ""Stage"": ""Being Cleaned"",
    ""Status"": ""Delayed"",
    ""Color"": ""#dc2625""
  },
  {
    ""Zone"": ""Zone 1"",
    ""Number"": 103,
    ""Type"": ""Bed"",
    ""Stage"": ""Empty"",
    ""Status"": ""Empty"",
    ""Color"": ""#23c55e""
  },
  {
    ""Zone"": ""Zone 1"",
    ""Number"": 104,
    ""Type"": ""Bed"",
    ""Stage"": ""Patient"",
    ""Status"": ""Delay P#dc2625icted"",
    ""Color"": ""#e9b309""
  },
  {
    ""Zone"": ""Zone 1"",
    ""Number"": 105,
    ""Type"": ""Bed"",
    ""Stage"": ""In Treatment"",
    ""Status"": ""On Time"",
    ""Color"": ""#7f838e""
  },
  {
    ""Zone"": ""Zone 1"",
    ""Number"": 106,
    ""Type"": ""Bed"",
    ""Stage"": ""In Treatment"",
    ""Status"": ""On Time"",
    ""Color"": ""#7f838e""
  },
  {
    ""Zone"": ""Zone 1"",
    ""Number"": 107,
    ""Type"": ""Bed"",
    ""Stage"": ""In Treatment"",
    ""Status"": ""On Time"",
    ""Color"": ""#7f838e""
  },
  {
    ""Zone"": ""Zone 1"",
    ""Number"": 108,
    ""Type"": ""Bed"",
    ""Stage"": ""In Treatment"",
    ""Status"": ""Delay P#dc2625icted"",
    ""Color"": ""#e9b309""
  },
  {
    ""Zone"": ""Zone 1"",
    ""Number"": 109,
    ""Type"": ""Bed"",
    ""Stage"": ""In Treatment"",
    ""Status"": ""On Time"",
    ""Color"": ""#7f838e""
  },
  {
    ""Zone"": ""Zone 1"",
    ""Number"": 110,
    ""Type"": ""Bed"",
    ""Stage"": ""In Treatment"",
    ""Status"": ""On Time"",
    ""Color"": ""#7f838e""
  },
  {
    ""Zone"": ""Zone 1"",
    ""Number"": 141,
    ""Type"": ""Chair"",
    ""Stage"": ""In Treatment"",
    ""Status"": ""On Time"",
    ""Size"": ""80%"",
    ""Color"": ""#7f838e""
  },
  {
    ""Zone"": ""Zone 1"",
    ""Number"": 142,
    ""Type"": ""Chair"",
    ""Stage"": ""Empty"",
    ""Status"": ""Empty"",
    ""Size"": ""80%"",
    ""Color"": ""#23c55e""
  },
  {
    ""Zone"": ""Zone 1"",
    ""Number"": 143,
    ""Type"": ""Chair"",
    ""Stage"": ""Being Cleaned"",
    ""Status"": ""Delayed"",
    ""Size"": ""80%"",
    ""Color"": ""#dc2625""
  },
  {
    ""Zone"": ""Zone 1"",
    ""Number"": 144,
    ""Type"": ""Chair"",
    ""Stage"": ""In Treatment"",
    ""Status"": ""On Time"",
    ""Size"": ""80%"",
    ""Color"": ""#7f838e""
  },
  {
    ""Zone"": ""Zone 2"",
    ""Number"": 201,
    ""Type"": ""Bed"",
    ""Stage"": ""In Treatment"",
    ""Status"": ""On Time"",
    ""Color"": ""#7f838e""
  },
  {
    ""Zone"": ""Zone 2"",
    ""Number"": 202,
    ""Type"": ""Bed"",
    ""Stage"": ""Being Cleaned"",
    ""Status"": ""Delayed"",
    ""Color"": ""#dc2625""
  },
  {
    ""Zone"": ""Zone 2"",
    ""Number"": 203,
    ""Type"": ""Bed"",
    ""Stage"": ""Empty"",
    ""Status"": ""Empty"",
    ""Color"": ""#23c55e""
  },
  {
    ""Zone"": ""Zone 2"",
    ""Number"": 204,
    ""Type"": ""Bed"",
    ""Stage"": ""Patient"",
    ""Status"": ""Delay P#dc2625icted"",
    ""Color"": ""#e9b309""
  },
  {
    ""Zone"": ""Zone 2"",
    ""Number"": 205,
    ""Type"": ""Bed"",
    ""Stage"": ""In Treatment"",
    ""Status"": ""On Time"",
    ""Color"": ""#7f838e""
  },
  {
    ""Zone"": ""Zone 2"",
    ""Number"": 206,
    ""Type"": ""Bed"",
    ""Stage"": ""In Treatment"",
    ""Status"": ""On Time"",
    ""Color"": ""#7f838e""
  },
  {
    ""Zone"": ""Zone 2"",
    ""Number"": 207,
    ""Type"": ""Bed"",
    ""Stage"": ""In Treatment"",
    ""Status"": ""On Time"",
    ""Color"": ""#7f838e""
  },
  {
    ""Zone"": ""Zone 2"",
    ""Number"": 208,
    ""Type"": ""Bed"",
    ""Stage"": ""In Treatment"",
    ""Status"": ""Delay P#dc2625icted"",
    ""Color"": ""#e9b309""
  },
  {
    ""Zone"": ""Zone 2"",
    ""Number"": 209,
    ""Type"": ""Bed"",
    ""Stage"": ""In Treatment"",
    ""Status"": ""On Time"",
    ""Color"": ""#7f838e""
  },
  {
    ""Zone"": ""Zone 2"",
    ""Number"": 210,
    ""Type"": ""Bed"",
    ""Stage"": ""In Treatment"",
    ""Status"": ""On Time"",
    ""Color"": ""#7f838e""
  },
  {
    ""Zone"": ""Zone 2"",
    ""Number"": 211,
    ""Type"": ""Bed"",
    ""Stage"": ""In Treatment"",
    ""Status"": ""On Time"",
    ""Color"": ""#7f838e""
  },
  {
    ""Zone"": ""Zone 2"",
    ""Number"": 212,
    ""Type"": ""Bed"",
    ""Stage"": ""Empty"",
    ""Status"": ""Empty"",
    ""Color"": ""#23c55e""
  },
  {
    ""Zone"": ""Zone 3"",
    ""Number"": 301,
    ""Type"": ""Bed"",
    ""Stage"": ""Being Cleaned"",
    ""Status"": ""Delayed"",
    ""Color"": ""#dc2625""
  },
  {
    ""Zone"": ""Zone 3"",
    ""Number"": 302,
    ""Type"": ""Bed"",
    ""Stage"": ""In Treatment"",
    ""Status"": ""On Time"",
    ""Color"": ""#7f838e""
  },
  {
    ""Zone"": ""Zone 3"",
    ""Number"": 303,
    ""Type"": ""Bed"",
    ""Stage"": ""In Treatment"",
    ""Status"": ""On Time"",
    ""Color"": ""#7f838e""
  },
  {
    ""Zone"": ""Zone 3"",
    ""Number"": 304,
    ""Type"": ""Bed"",
    ""Stage"": ""Being Cleaned"",
    ""Status"": ""Delayed"",
    ""Color"": ""#dc2625""
  },
  {
    ""Zone"": ""Zone 3"",
    ""Number"": 305,
    ""Type"": ""Bed"",
    ""Stage"": ""Empty"",
    ""Status"": ""Empty"",
    ""Color"": ""#23c55e""
  },
  {
    ""Zone"": ""Zone 3"",
    ""Number"": 306,
    ""Type"": ""Bed"",
    ""Stage"": ""Patient"",
    ""Status"": ""Delay P#dc2625icted"",
    ""Color"": ""#e9b309""
  },
  {
    ""Zone"": ""Zone 3"",
    ""Number"": 307,
    ""Type"": ""Bed"",
    ""Stage"": ""In Treatment"",
    ""Status"": ""On Time"",
    ""Color"": ""#7f838e""
  },
  {
    ""Zone"": ""Zone 3"",
    ""Number"": 308,
    ""Type"": ""Bed"",
    ""Stage"": ""In Treatment"",
    ""Status"": ""On Time"",
    ""Color"": ""#7f838e""
  },
  {
    ""Zone"": ""Zone 3"",
    ""Number"": 309,
    ""Type"": ""Bed"",
    ""Stage"": ""In Treatment"",
    ""Status"": ""On Time"",
    ""Color"": ""#7f838e""
  },
  {
    ""Zone"": ""Zone 3"",
    ""Number"": 310,
    ""Type"": ""Bed"",
    ""Stage"": ""In Treatment"",
    ""Status"": ""Delay P#dc2625icted"",
    ""Color"": ""#e9b309""
  },
  {
    ""Zone"": ""Zone 3"",
    ""Number"": 311,
    ""Type"": ""Bed"",
    ""Stage"": ""In Treatment"",
    ""Status"": ""On Time"",
    ""Color"": ""#7f838e""
  },
  {
    ""Zone"": ""Zone 3"",
    ""Number"": 312,
    ""Type"": ""Bed"",
    ""Stage"": ""In Treatment"",
    ""Status"": ""On Time"",
    ""Color"": ""#7f838e""
  },
  {
    ""Zone"": ""Zone 4"",
    ""Number"": 401,
    ""Type"": ""Bed"",
    ""Stage"": ""In Treatment"",
    ""Status"": ""On Time"",
    ""Color"": ""#7f838e""
  },
  {
    ""Zone"": ""Zone 4"",
    ""Number"": 402,
    ""Type"": ""Bed"",
    ""Stage"": ""Empty"",
    ""Status"": ""Empty"",
    ""Color"": ""#23c55e""
  },
  {
    ""Zone"": ""Zone 4"",
    ""Number"": 403,
    ""Type"": ""Bed"",
    ""Stage"": ""Being Cleaned"",
    ""Status"": ""Delayed"",
    ""Color"": ""#dc2625""
  },
  {
    ""Zone"": ""Zone 4"",
    ""Number"": 404,
    ""Type"": ""Bed"",
    ""Stage"": ""In Treatment"",
    ""Status"": ""On Time"",
    ""Color"": ""#7f838e""
  },
  {
    ""Zone"": ""Zone 4"",
    ""Number"": 405,
    ""Type"": ""Bed"",
    ""Stage"": ""In Treatment"",
    ""Status"": ""On Time"",
    ""Color"": ""#7f838e""
  },
  {
    ""Zone"": ""Zone 4"",
    ""Number"": 406,
    ""Type"": ""Bed"",
    ""Stage"": ""Being Cleaned"",
    ""Status"": ""Delayed"",
    ""Color"": ""#dc2625""
  },
  {
    ""Zone"": ""Zone 4"",
    ""Number"": 407,
    ""Type"": ""Bed"",
    ""Stage"": ""Empty"",
    ""Status"": ""Empty"",
    ""Color"": ""#23c55e""
  },
  {
    ""Zone"": ""Zone 4"",
    ""Number"": 408,
    ""Type"": ""Bed"",
    ""Stage"": ""Patient"",
    ""Status"": ""Delay P#dc2625icted"",
    ""Color"": ""#e9b309""
  },
  {
    ""Zone"": ""Zone 4"",
    ""Number"": 409,
    ""Type"": ""Bed"",
    ""Stage"": ""In Treatment"",
    ""Status"": ""On Time"",
    ""Color"": ""#7f838e""
  },
  {
    ""Zone"": ""Zone 4"",
    ""Number"": 410,
    ""Type"": ""Bed"",
    ""Stage"": ""In Treatment"",
    ""Status"": ""On Time"",
    ""Color"": ""#7f838e""
  },
  {
    ""Zone"": ""Zone 4"",
    ""Number"": 411,
    ""Type"": ""Bed"",
    ""Stage"": ""In Treatment"",
    ""Status"": ""On Time"",
    ""Color"": ""#7f838e""
  },
  {
    ""Zone"": ""Zone 4"",
    ""Number"": 412,
    ""Type"": ""Bed"",
    ""Stage"": ""In Treatment"",
    ""Status"": ""Delay P#dc2625icted"",
    ""Color"": ""#e9b309""
  },
  {
    ""Zone"": ""Zone 5"",
    ""Number"": 541,
    ""Type"": ""Chair"",
    ""Stage"": ""In Treatment"",
    ""Status"": ""On Time"",
    ""Size"": ""80%"",
    ""Color"": ""#7f838e""
  },
  {
    ""Zone"": ""Zone 5"",
    ""Number"": 542,
    ""Type"": ""Chair"",
    ""Stage"": ""In Treatment"",
    ""Status"": ""On Time"",
    ""Size"": ""80%"",
    ""Color"": ""#7f838e""
  },
  {
    ""Zone"": ""Zone 5"",
    ""Number"": 543,
    ""Type"": ""Chair"",
    ""Stage"": ""In Treatment"",
    ""Status"": ""On Time"",
    ""Size"": ""80%"",
    ""Color"": ""#7f838e""
  },
  {
    ""Zone"": ""Zone 5"",
    ""Number"": 544,
    ""Type"": ""Chair"",
    ""Stage"": ""Empty"",
    ""Status"": ""Empty"",
    ""Size"": ""80%"",
    ""Color"": ""#23c55e""
  },
  {
    ""Zone"": ""Zone 5"",
    ""Number"": 545,
    ""Type"": ""Chair"",
    ""Stage"": ""Being Cleaned"",
    ""Status"": ""Delayed"",
    ""Size"": ""80%"",
    ""Color"": ""#dc2625""
  },
  {
    ""Zone"": ""Zone 5"",
    ""Number"": 546,
    ""Type"": ""Chair"",
    ""Stage"": ""In Treatment"",
    ""Status"": ""On Time"",
    ""Size"": ""80%"",
    ""Color"": ""#7f838e""
  },
  {
    ""Zone"": ""Zone 5"",
    ""Number"": 547,
    ""Type"": ""Chair"",
    ""Stage"": ""In Treatment"",
    ""Status"": ""On Time"",
    ""Size"": ""80%"",
    ""Color"": ""#7f838e""
  },
  {
    ""Zone"": ""Zone 5"",
    ""Number"": 548,
    ""Type"": ""Chair"",
    ""Stage"": ""Being Cleaned"",
    ""Status"": ""Delayed"",
    ""Size"": ""80%"",
    ""Color"": ""#dc2625""
  },
  {
    ""Zone"": ""Zone 6"",
    ""Number"": 601,
    ""Type"": ""Bed"",
    ""Stage"": ""Empty"",
    ""Status"": ""Empty"",
    ""Color"": ""#23c55e""
  },
  {
    ""Zone"": ""Zone 6"",
    ""Number"": 602,
    ""Type"": ""Bed"",
    ""Stage"": ""Patient"",
    ""Status"": ""Delay P#dc2625icted"",
    ""Color"": ""#e9b309""
  },
  {
    ""Zone"": ""Zone 6"",
    ""Number"": 603,
    ""Type"": ""Bed"",
    ""Stage"": ""In Treatment"",
    ""Status"": ""On Time"",
    ""Color"": ""#7f838e""
  },
  {
    ""Zone"": ""Zone 6"",
    ""Number"": 604,
    ""Type"": ""Bed"",
    ""Stage"": ""In Treatment"",
    ""Status"": ""On Time"",
    ""Color"": ""#7f838e""
  },
  {
    ""Zone"": ""Zone 6"",
    ""Number"": 605,
    ""Type"": ""Bed"",
    ""Stage"": ""In Treatment"",
    ""Status"": ""On Time"",
    ""Color"": ""#7f838e""
  },
  {
    ""Zone"": ""Zone 6"",
    ""Number"": 606,
    ""Type"": ""Bed"",
    ""Stage"": ""In Treatment"",
    ""Status"": ""Delay P#dc2625icted"",
    ""Color"": ""#e9b309""
  },
  {
    ""Zone"": ""Zone 6"",
    ""Number"": 607,
    ""Type"": ""Bed"",
    ""Stage"": ""In Treatment"",
    ""Status"": ""On Time"",
    ""Color"": ""#7f838e""
  },
  {
    ""Zone"": ""Zone 6"",
    ""Number"": 608,
    ""Type"": ""Bed"",
    ""Stage"": ""In Treatment"",
    ""Status"": ""On Time"",
    ""Color"": ""#7f838e""
  },
  {
    ""Zone"": ""Zone 6"",
    ""Number"": 609,
    ""Type"": ""Bed"",
    ""Stage"": ""In Treatment"",
    ""Status"": ""On Time"",
    ""Color"": ""#7f838e""
  },
  {
    ""Zone"": ""Zone 6"",
    ""Number"": 610,
    ""Type"": ""Bed"",
    ""Stage"": ""Empty"",
    ""Status"": ""Empty"",
    ""Color"": ""#23c55e""
  },
  {
    ""Zone"": ""Zone 6"",
    ""Number"": 611,
    ""Type"": ""Bed"",
    ""Stage"": ""Being Cleaned"",
    ""Status"": ""Delayed"",
    ""Color"": ""#dc2625""
  },
  {
    ""Zone"": ""Zone 6"",
    ""Number"": 612,
    ""Type"": ""Bed"",
    ""Stage"": ""In Treatment"",
    ""Status"": ""On Time"",
    ""Color"": ""#7f838e""
  },
  {
    ""Zone"": ""Zone 6"",
    ""Number"": 613,
    ""Type"": ""Bed"",
    ""Stage"": ""In Treatment"",
    ""Status"": ""On Time"",
    ""Color"": ""#7f838e""
  },
  {
    ""Zone"": ""Zone 6"",
    ""Number"": 614,
    ""Type"": ""Bed"",
    ""Stage"": ""Being Cleaned"",
    ""Status"": ""Delayed"",
    ""Color"": ""#dc2625""
  },
  {
    ""Zone"": ""Zone 7"",
    ""Number"": 701,
    ""Type"": ""Bed"",
    ""Stage"": ""Empty"",
    ""Status"": ""Empty"",
    ""Color"": ""#23c55e""
  },
  {
    ""Zone"": ""Zone 7"",
    ""Number"": 702,
    ""Type"": ""Bed"",
    ""Stage"": ""Patient"",
    ""Status"": ""Delay P#dc2625icted"",
    ""Color"": ""#e9b309""
  },
  {
    ""Zone"": ""Zone 7"",
    ""Number"": 703,
    ""Type"": ""Bed"",
    ""Stage"": ""In Treatment"",
    ""Status"": ""On Time"",
    ""Color"": ""#7f838e""
  },
  {
    ""Zone"": ""Zone 7"",
    ""Number"": 704,
    ""Type"": ""Bed"",
    ""Stage"": ""In Treatment"",
    ""Status"": ""On Time"",
    ""Color"": ""#7f838e""
  },
  {
    ""Zone"": ""Zone 7"",
    ""Number"": 705,
    ""Type"": ""Bed"",
    ""Stage"": ""In Treatment"",
    ""Status"": ""On Time"",
    ""Color"": ""#7f838e""
  },
  {
    ""Zone"": ""Zone 7"",
    ""Number"": 706,
    ""Type"": ""Bed"",
    ""Stage"": ""In Treatment"",
    ""Status"": ""Delay P#dc2625icted"",
    ""Color"": ""#e9b309""
  },
  {
    ""Zone"": ""Zone 7"",
    ""Number"": 741,
    ""Type"": ""Chair"",
    ""Stage"": ""In Treatment"",
    ""Status"": ""On Time"",
    ""Size"": ""80%"",
    ""Color"": ""#7f838e""
  },
  {
    ""Zone"": ""Zone 7"",
    ""Number"": 742,
    ""Type"": ""Chair"",
    ""Stage"": ""In Treatment"",
    ""Status"": ""On Time"",
    ""Size"": ""80%"",
    ""Color"": ""#7f838e""
  },
  {
    ""Zone"": ""Zone 9"",
    ""Number"": 901,
    ""Type"": ""Bed"",
    ""Stage"": ""In Treatment"",
    ""Status"": ""On Time"",
    ""Color"": ""#7f838e""
  },
  {
    ""Zone"": ""Zone 9"",
    ""Number"": 902,
    ""Type"": ""Bed"",
    ""Stage"": ""Empty"",
    ""Status"": ""Empty"",
    ""Color"": ""#23c55e""
  },
  {
    ""Zone"": ""Zone 9"",
    ""Number"": 903,
    ""Type"": ""Bed"",
    ""Stage"": ""Being Cleaned"",
    ""Status"": ""Delayed"",
    ""Color"": ""#dc2625""
  },
  {
    ""Zone"": ""Zone 9"",
    ""Number"": 904,
    ""Type"": ""Bed"",
    ""Stage"": ""In Treatment"",
    ""Status"": ""On Time"",
    ""Color"": ""#7f838e""
  },
  {
    ""Zone"": ""Zone 9"",
    ""Number"": 941,
    ""Type"": ""Chair"",
    ""Stage"": ""In Treatment"",
    ""Status"": ""On Time"",
    ""Size"": ""80%"",
    ""Color"": ""#7f838e""
  },
  {
    ""Zone"": ""Zone 9"",
    ""Number"": 942,
    ""Type"": ""Chair"",
    ""Stage"": ""Being Cleaned"",
    ""Status"": ""Delayed"",
    ""Size"": ""80%"",
    ""Color"": ""#dc2625""
  }
]

";
    }
}
