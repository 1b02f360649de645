using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;

namespace valdetor.Studio.Shared.Pages.AIStudio.Sections.Predict
{
	/// <summary>
	/// Next Steps Prediction Section - Predicts the next activity in a trace.
	/// Shows probability distribution of potential next steps based on current activity and historical patterns.
	/// </summary>
	public partial class NextStepsSection : ComponentBase
	{
	}
}
