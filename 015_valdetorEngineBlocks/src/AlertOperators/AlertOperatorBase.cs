/*
 * Contract for alert operators: evaluate a parent block's output, and save or load settings as
 * text.
 */
namespace valdetor.Engine.Blocks.AlertOperators
{
	public abstract class AlertOperatorBase
	{
		public abstract AlertOutput Execute(BaseBlock parentBlock, ValdetorNotebook notebook);
		public abstract string SaveSettingsToString();
		public abstract void LoadSettingsFromText(string text);
	}
}
