using System;
using valdetor.Engine.Model.Super;

namespace valdetor.Engine.Blocks.AlertOperators
{
    /// <summary>
    /// Result of one alert evaluation; the operator fills it in even when evaluation fails, so
    /// callers check HasError before they read AlertTriggered.
    /// </summary>
    public class AlertOutput
    {
        /// <summary>
        /// An error occurred during execution
        /// </summary>
        public bool HasError { get; set; }

        /// <summary>
        /// Error message if HasError is true
        /// </summary>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// The Alert was triggerred
        /// </summary>
        public bool AlertTriggered { get; set; }

        /// <summary>
        /// The Time the Alert was triggerred
        /// </summary>
        public DateTime AlertTrigerredDateTime { get; set; }

        /// <summary>
        /// The Case View
        /// </summary>
        public SuperCaseView CaseView { get; set; }

        /// <summary>
        /// The Alert Operator Type
        /// </summary>
        public AlertOperatorTypeEnum AlertOperatorType { get; set; }

        /// <summary>
        /// The Alert Text
        /// </summary>
        public string AlertText { get; set; }

        /// <summary>
        /// The System Alert Text
        /// </summary>
        public string AlertSystemText { get; set; }

        /// <summary>
        /// The Desired Value of the Operator
        /// </summary>
        public object DesiredValue { get; set; }

        /// <summary>
        /// The Actual Value of the Operator
        /// </summary>
        public object ActualValue { get; set; }
    }
}
