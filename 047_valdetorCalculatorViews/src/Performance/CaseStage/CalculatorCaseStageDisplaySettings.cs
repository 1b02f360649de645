/*
 * Holds a single mutable display setting, the case state view type, which starts as View1.
 */
using System.Text.Json.Serialization;
using FluentValidation;
using Microsoft.AspNetCore.Components;

namespace valdetor.CalculatorViews.Performance.CaseStage
{
    public class CalculatorCaseStageDisplaySettings
    {
		public CaseStateViewType ViewType { get; set; } = CaseStateViewType.View1;
    }
}
