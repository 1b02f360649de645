/*
 * Completion arguments for an asynchronous CSV load, carrying the loaded table and the line
 * numbers that failed.
 */
using System;
using System.ComponentModel;
using System.Data;

namespace valdetor.Engine.IO.Csv
{
    public class LoadCompletedEventArgs : AsyncCompletedEventArgs
    {	    
		public LoadCompletedEventArgs(Exception error, bool cancelled, object userState) : base(error, cancelled, userState) { }
		public int[] LineErrors { get; set; }
	    public DataTable Table { get; set; }
	}
}
