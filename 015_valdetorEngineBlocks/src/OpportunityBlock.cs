using System;
using valdetor.Engine.Helpers;
using Newtonsoft.Json;

namespace valdetor.Engine.Blocks
{
    public class OpportunityBlock : BaseBlock
    {
        public Guid OpportunityId { get; set; }
        public override string GetOperatorTypeName()
        {
            return this.GetType().Name;
        }
        /// <summary>
        /// For a opportunity block we do not execute the block rather we set the output to the input of its parrent.
        /// </summary>
        public override void Execute(Guid executionId)
        {
            this.IsExecuting = true;

            // With no parent the output is cleared, and HasExecuted and the executed event are
            // left untouched.
            if (this.ParentBlock == null)
            {
                OutputCaseView = null;
            }
            else
            {
                OutputCaseView = ParentBlock.OutputCaseView;
                this.HasExecuted = true;
                this.RaiseExecutedEvent();
            }

            this.IsExecuting = false;
        }

        /// <summary>
        /// Only the opportunity id is persisted, as a JSON GUID string.
        /// </summary>
        public override string SaveOperatorSettingsToString()
        {
            return ValdetorJson.SerializeObject(OpportunityId);
        }

        public override void LoadOperatorSettingsFromString(string text)
        {
            // Text that is not a JSON GUID makes the deserializer throw.
            this.OpportunityId = JsonConvert.DeserializeObject<Guid>(text);
        }
    }
}
