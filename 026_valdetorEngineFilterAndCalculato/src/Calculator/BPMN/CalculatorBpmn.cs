using System;
using System.Data;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Types;
using Newtonsoft.Json;
using System.Linq;
using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Engine.Helpers;
using valdetor.Engine.Discovery.InductiveMiner;

namespace valdetor.Engine.FilterAndCalculator.Calculator.BPMN
{
    /// <summary>
    /// Calculator that discovers a BPMN model from a case view.
    /// </summary>
    public class CalculatorBpmn : CalculatorBase, ICalculator<BpmnOutput>
    {
		/// <summary>
		/// Gets or sets the Ebsilon value used by the SplitMiner algorithm implementation.
		/// </summary>
		public double Ebsilon { get; set; } = 0.1;

        /// <summary>
        /// Gets or sets the Eta value used by the SplitMiner algorithm implementation.
        /// </summary>
        public double Eta { get; set; } = 0.4;

        /// <summary>
        /// Gets or sets a value indicating whether the diagram is horizontal (orthogonal).
        /// </summary>
        public bool IsDiagramHorizontal { get; set; } = true;

        /// <summary>
        /// Gets or sets the border label for the diagram.
        /// </summary>
        public string BorderLabel { get; set; } = "";

        /// <summary>
        /// Gets or sets the discovery algorithm to use for BPMN generation.
        /// </summary>
        public DiscoveryAlgorithmEnum DiscoveryAlgorithm { get; set; } = DiscoveryAlgorithmEnum.InductiveMinerV2;

        /// <summary>
        /// Event that is called when the calculation reports progress.
        /// </summary>
        public event CalculateProgressChangedEventHandler ProgressEvent;

        /// <summary>
        /// Always builds the DFG first, so the graph is available in the output whichever algorithm
        /// is chosen.
        /// </summary>
        public BpmnOutput Calculate(SuperCaseView caseView)
		{
            var speedLogger = new SpeedLogger("CalculatorBpmn");

			// get the DFG for the output
			var dfg = caseView.GetDfg(true);
            var output = new BpmnOutput() { OperatorName = "CalculatorBpmn", OutputCaseView = caseView, Result = new CalculatorResult(BlockResultTypeEnum.Success), DirectlyFollowsGraph = dfg };

            Console.WriteLine(speedLogger.GetLogText($"Created DFG - dfg.Nodes: {dfg.Nodes.Length}, Edges: {dfg.Edges.Length}"));

            // This table only defines From, To and Count columns with no rows in this method;
            // Count is stored as text.
            DataTable resultTable = new DataTable();
            resultTable.Columns.Add(new DataColumn("From", typeof(string)));
            resultTable.Columns.Add(new DataColumn("To", typeof(string)));
            resultTable.Columns.Add(new DataColumn("Count", typeof(string)));

            output.Tables = [resultTable];

            switch (DiscoveryAlgorithm)
            {
                // Only SplitMiner uses Ebsilon, Eta, BorderLabel and IsDiagramHorizontal, and only
                // it fills WarningMessages; the other branches ignore these settings.
                case DiscoveryAlgorithmEnum.SplitMiner:
                {
                    var sp = new valdetor.Engine.Discovery.Bpmn.SplitMiner();
                    output.BpmnXml = sp.Run(BorderLabel, caseView, Ebsilon, Eta, IsDiagramHorizontal);
                    output.WarningMessages = sp.WarningMessages;
                    output.InfoMessages = sp.InfoMessages;
                    Console.WriteLine(speedLogger.GetLogText("SplitMiner.Run"));
                    break;
                }
                case DiscoveryAlgorithmEnum.InductiveMiner:
                {
                    // The classic InductiveMiner is given 0 as its second argument, and it sets no
                    // messages.
                    var tree = valdetor.Engine.Discovery.InductiveMiner.InductiveMinerAlgorithm.CalculateFromCaseView(caseView, 0);
                    var bPMN = tree.ToSuperBpmn().ToBpmn20("");
                    output.BpmnXml = bPMN.ToXmlString();
                    Console.WriteLine(speedLogger.GetLogText("InductiveMiner"));
                    break;
                }
                case DiscoveryAlgorithmEnum.InductiveMinerV2:
                {
                    var tree = valdetor.Engine.Discovery.InductiveMinerV2.InductiveMinerV2Algorithm.CalculateFromCaseView(caseView);
                    var bPMN = tree.ToSuperBpmn().ToBpmn20("");
                    output.BpmnXml = bPMN.ToXmlString();
                    Console.WriteLine(speedLogger.GetLogText("InductiveMinerV2"));
                    break;
                }
                // AlphaMiner runs the same InductiveMinerV2 discovery and says so in InfoMessages,
                // so its model is identical to InductiveMinerV2.
                case DiscoveryAlgorithmEnum.AlphaMiner:
                {
                    var tree = valdetor.Engine.Discovery.InductiveMinerV2.InductiveMinerV2Algorithm.CalculateFromCaseView(caseView);
                    var bPMN = tree.ToSuperBpmn().ToBpmn20("");
                    output.BpmnXml = bPMN.ToXmlString();
                    output.InfoMessages = new[] { "Alpha Miner: BPMN generated using Inductive Miner V2 structural discovery" };
                    Console.WriteLine(speedLogger.GetLogText("AlphaMiner (via InductiveMinerV2)"));
                    break;
                }
                // HeuristicsMiner also runs InductiveMinerV2 and reports this in InfoMessages
                // rather than producing a separate model.
                case DiscoveryAlgorithmEnum.HeuristicsMiner:
                {
                    var tree = valdetor.Engine.Discovery.InductiveMinerV2.InductiveMinerV2Algorithm.CalculateFromCaseView(caseView);
                    var bPMN = tree.ToSuperBpmn().ToBpmn20("");
                    output.BpmnXml = bPMN.ToXmlString();
                    output.InfoMessages = new[] { "Heuristics Miner: BPMN generated using Inductive Miner V2 structural discovery" };
                    Console.WriteLine(speedLogger.GetLogText("HeuristicsMiner (via InductiveMinerV2)"));
                    break;
                }
            }

			// An enum value not handled above leaves BpmnXml null while the result still reports
			// success.
			ProgressEvent?.Invoke(percentComplete: 100);
            return output;
		}

        public CalculatorResult IsCaseViewValid(SuperCaseView caseView)
        {
            return new CalculatorResult(true);
        }

        /// <summary>
        /// Initializes a new instance of the calculator from the serialized JSON object.
        /// </summary>
        /// <param name="text"></param>
        public void LoadSettingsFromText(string text)
		{
			// Every setting is copied together; a JSON text that omits a field yields that field's
			// default from the new instance rather than keeping the current value.
			CalculatorBpmn calculator = JsonConvert.DeserializeObject<CalculatorBpmn>(text);
            if (calculator != null)
            {
                Ebsilon = calculator.Ebsilon;
                Eta = calculator.Eta;
                BorderLabel = calculator.BorderLabel;
                IsDiagramHorizontal = calculator.IsDiagramHorizontal;
                DiscoveryAlgorithm = calculator.DiscoveryAlgorithm;
            }
		}

		/// <summary>
		/// Serializes the settings as a JSON string.
		/// </summary>
		/// <returns></returns>
		public string SaveSettingsToString()
		{
            return ValdetorJson.SerializeObject(this);
        }

        public string ToEnglish(SuperCaseView caseView)
        {
            return "Show Bpmn";
        }
        public ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
        {
            return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.NotImplemented);
        }
	}
}
