namespace valdetor.Engine.Actions.SharpScript.Script
{
	/// <summary>
	/// The notebook a script runs in, as scripts see it (IAnalysis.Notebook); scripts use no member of it yet.
	/// </summary>
	public interface INotebook
	{
	}
}
