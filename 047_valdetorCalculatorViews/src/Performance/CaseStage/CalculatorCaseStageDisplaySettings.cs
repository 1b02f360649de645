using System.Text.Json.Serialization;
using valdetor_studio.blazor.Filter;
using FluentValidation;
using Microsoft.AspNetCore.Components;

namespace valdetor.CalculatorViews.Performance.CaseStage
{
    public class CalculatorCaseStageDisplaySettings
    {
		public CaseStateViewType ViewType { get; set; } = CaseStateViewType.View1;
    }
}
