/*
 * Completion arguments for an asynchronous save, adding how many records were written.
 */
using System;
using System.ComponentModel;

namespace valdetor.Engine.IO.Csv
{
    public class SaveCompletedEventArgs : AsyncCompletedEventArgs
    {
		public SaveCompletedEventArgs(Exception error, bool cancelled, object userState) : base(error, cancelled, userState) { }
		
		public int RecordCount { get; set; }
	}
}
