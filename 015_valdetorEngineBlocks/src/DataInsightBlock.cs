using valdetor.Engine.FilterAndCalculator;
using Newtonsoft.Json;
using valdetor.Engine.Helpers;
using System;

namespace valdetor.Engine.Blocks
{
    public class DataInsightBlock : BaseBlock
    {
        /// <summary>
        /// The id of the insight whose data this block displays
        /// </summary>
        public Guid InsightId { get; set; }

        /// <summary>
        /// The block name is the text name we can display as the block name
        /// </summary>
        /// <returns></returns>
        public override string GetOperatorTypeName()
        {
            // Uses the runtime type, so a subclass reports its own class name.
            return this.GetType().Name;
        }

        /// <summary>
        /// This function passes the output of the parent block through to this block.
        /// </summary>
        public override void Execute(Guid executionId)
        {
            IsExecuting = true;
            if (ParentBlock == null)
            {
                // With no parent, the output is cleared, but HasExecuted is not set and no
                // executed event is raised.
                OutputCaseView = null;
            }
            else
            {
                OutputCaseView = ParentBlock.OutputCaseView;

                HasExecuted = true;
                RaiseExecutedEvent();
            }

            IsExecuting = false;
        }

        /// <summary>
        /// This returns the metadata for the operator which indicates the data that was used to create the workbook
        /// </summary>
        /// <returns>An JSON string containing the operator setting.</returns>
        public override string SaveOperatorSettingsToString()
        {
            // The saved settings are only the InsightId serialized as a JSON string.
            // LoadOperatorSettingsFromString expects that same shape back.
            return ValdetorJson.SerializeObject(InsightId);
        }

        /// <summary>
        /// This function loads the operator from a string representation of the settings
        /// </summary>
        /// <param name="text">The JSON string to load the settings from.</param>
        public override void LoadOperatorSettingsFromString(string text)
        {
            InsightId = JsonConvert.DeserializeObject<Guid>(text);
        }
    }
}
