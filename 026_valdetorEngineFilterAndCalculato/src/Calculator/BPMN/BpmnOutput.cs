using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Dfg;
using System.Collections.Generic;
using System.IO;

namespace valdetor.Engine.FilterAndCalculator.Calculator.BPMN
{
	/// <summary>
	/// Holds the discovered BPMN XML together with the directly-follows graph and the messages from
	/// the discovery run.
	/// </summary>
	public class BpmnOutput : CalculatorOutputBase
    {
        /// <summary>
        /// Gets or sets the DirectlyFollowsGraph. This can be null.
        /// </summary>
        public SuperDfg DirectlyFollowsGraph { get; set; } = null;

        /// <summary>
        /// Gets or sets the Bpmn XML result.
        /// </summary>
        public string BpmnXml { get; set; } = null;

        /// <summary>
        /// Gets warning messages from the discovery algorithm.
        /// </summary>
        public IEnumerable<string> WarningMessages { get; internal set; } = null;

        /// <summary>
        /// Gets informational messages from the discovery algorithm.
        /// </summary>
        public IEnumerable<string> InfoMessages { get; internal set; } = null;

        /// <summary>
        /// Saves the BPMN XML as bpmn.xml in the given directory.
        /// </summary>
        /// <param name="directory">The calculator directory where artifacts are saved.</param>
        /// <returns>Array holding the path of the saved BPMN file.</returns>
        public override string[] SaveCalculatorPackage(string directory)
        {
            // The base package is written first; its artifact paths are not included in the
            // returned array, which lists only the BPMN file.
            base.SaveCalculatorPackage(directory);
            var artifacts = new List<string>();

            var bpmnPath = Path.Combine(directory, "bpmn.xml");
            // An existing bpmn.xml in the directory is overwritten, and a null BpmnXml is written
            // as an empty file.
            File.WriteAllText(bpmnPath, BpmnXml);
            artifacts.Add(bpmnPath);

            return artifacts.ToArray();
        }
    }
}
