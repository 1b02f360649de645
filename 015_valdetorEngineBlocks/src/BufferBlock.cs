/*
 * Passes the parent block's output case view through unchanged, timing the step and raising the
 * executed event; without a parent it clears its output and does not mark itself executed.
 */
namespace valdetor.Engine.Blocks
{
    using valdetor.Engine.FilterAndCalculator;
    using valdetor.Engine.Model.Super;
    using System;
    using System.Diagnostics;

    public class BufferBlock : BaseBlock
    {
        public override void Execute(Guid executionId)
        {
            var watch = Stopwatch.StartNew();
            this.IsExecuting = true;

            if (this.ParentBlock != null)
            {
                this.OutputCaseView = this.ParentBlock.OutputCaseView;
                this.ExecutionDuration = watch.Elapsed;
                this.HasExecuted = true;
                this.RaiseExecutedEvent();
            }
            else
            {
                // HasExecuted keeps its previous value and no event is raised on this path.
                OutputCaseView = null;
            }

            this.IsExecuting = false;
        }
    }
}
