/*
 * Collects prompt segments and exposes totals summed across them: characters, words and estimated
 * tokens.
 */
using valdetor.Engine.FilterAndCalculator.Calculators;
using System.Collections.Generic;
using System.Linq;

namespace valdetor.Engine.FilterAndCalculator.Calculator.AI
{
    public class CalculatorLLMPromptsOutput : CalculatorOutputBase
    {
        public List<KnowledgeSegment> MessageSections { get; internal set; } = new List<KnowledgeSegment>();
        /// <summary>
        /// Builds a new list on every access, so editing it does not change MessageSections.
        /// </summary>
        public List<string> Messages { get { return MessageSections.Select(p => p.Message).ToList(); } }
        public CalculatorLLMPromptsOutput(string operatorName, string llmText) :
            base(operatorName, llmText) { }

        public int CharCount { get { return MessageSections.Sum(p => p.CharCount); } }
        public int WordCount { get { return MessageSections.Sum(p => p.WordCount); } }
        public double EstimatedTokens { get { return MessageSections.Sum(p => p.EstimatedTokens); } }
        public double GetCapacityValue()
        {
            // For example, 64000 estimated tokens gives 0.5, and any value above 1 exceeds the
            // fixed divisor.
            return this.EstimatedTokens / 128000;
        }
    }
}
