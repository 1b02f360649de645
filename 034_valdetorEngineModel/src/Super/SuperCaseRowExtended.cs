/*
 * Pairs a case row with a free-form bag of named values: SetProperty inserts or overwrites, and
 * GetProperty reads values back. Keys are compared ordinally and case-sensitively.
 */
using System.Collections.Generic;

namespace valdetor.Engine.Model.Super
{
    public class SuperCaseRowExtended
    {
        public SuperCaseRow Case { get; set; }

        readonly Dictionary<string, object> Properties;

        public SuperCaseRowExtended( SuperCaseRow caseRow )
        {
            Properties = new Dictionary<string, object>();
            Case = caseRow;
        }

        public void SetProperty(string name, object value)
        {
            if ( Properties.ContainsKey( name ) )
            {
                Properties[ name ] = value;
            }
            else
            {
                Properties.Add( name, value );
            }
        }


        /// <summary>
        /// Returns null both for an unknown name and for a name stored with a null value, so
        /// callers cannot tell the two apart.
        /// </summary>
        public object GetProperty( string name )
        {
            if ( Properties.ContainsKey( name ) )
            {
                return Properties[ name ];
            }

            return null;
        }

    }
}
