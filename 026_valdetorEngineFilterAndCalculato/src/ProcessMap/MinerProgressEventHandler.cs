namespace valdetor.Engine.FilterAndCalculator.ProcessMap
{
	using System;
	using System.ComponentModel;

	/// <summary>
	/// Delegate MinerProgressEventHandler
	/// </summary>
	/// <param name="e">The <see cref="ProgressChangedEventArgs"/> instance containing the event data.</param>
	public delegate void MinerProgressEventHandler (ProgressChangedEventArgs e);

	/// <summary>
	/// Delegate MinerProgressChangedEventHandler
	/// </summary>
	/// <param name="e">The <see cref="ProgressChangedEventArgs" /> instance containing the event data.</param>
	public delegate void MinerProgressChangedEventHandler (ProgressChangedEventArgs e);
}
