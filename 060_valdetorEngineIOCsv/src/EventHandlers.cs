/*
 * Delegate signatures for reporting progress and for completing load and save operations.
 */
using System.ComponentModel;

namespace valdetor.Engine.IO.Csv
{
    public delegate void IOProgressChangedEventHandler(ProgressChangedEventArgs e);

    public delegate void LoadCompletedEventHandler(object sender, LoadCompletedEventArgs e);

    public delegate void SaveCompletedEventHandler(object sender, SaveCompletedEventArgs e);
}
