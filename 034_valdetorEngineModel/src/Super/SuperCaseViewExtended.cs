/*
 * Pairs a case view with extended rows and a list of unique property names, which start empty and
 * grow only through AddPropertyName.
 */
using System;
using System.Collections.Generic;

namespace valdetor.Engine.Model.Super
{
	/// <summary>
	/// Modified version of SuperCaseView that has a set of SuperCaseRow objects
	/// </summary>
	public sealed class SuperCaseViewExtended
	{
		public SuperCaseView CaseView;

		private readonly List<string> _propertyNames;
		/// <summary>
		/// Returns a new array copy on each read.
		/// </summary>
		public string[] PropertyNames => _propertyNames.ToArray();

		public List<SuperCaseRowExtended> ExtendedRows { get; private set; }

		public SuperCaseViewExtended(SuperCaseView caseView)
		{
			_propertyNames = new List<string>();
			this.CaseView = caseView;
			this.ExtendedRows = new List<SuperCaseRowExtended>();
		}

		public SuperCaseViewExtended(SuperCaseView caseView, IEnumerable<SuperCaseRowExtended> extendedRows)
		{
			_propertyNames = new List<string>();
			this.CaseView = caseView;
			// Copies the given rows into a new list.
			this.ExtendedRows = new List<SuperCaseRowExtended>(extendedRows);
		}

		public void AddPropertyName(string name)
		{
			// The check is case-sensitive, so adding "Id" twice keeps one entry, but "id" adds
			// another.
			if (!_propertyNames.Contains(name))
			{
				_propertyNames.Add(name);
			}
		}
	}
}
