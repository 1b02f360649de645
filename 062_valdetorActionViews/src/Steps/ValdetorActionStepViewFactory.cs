using System;
using System.Collections.Generic;
using System.Linq;

namespace valdetor.ActionViews.Steps
{
    /// <summary>
    /// Holds the registered step mappers and finds the one for a stored step type name; a name
    /// that no row matches gets the error editor.
    /// </summary>
    public class ValdetorActionStepViewFactory
    {
        public List<ValdetorActionStepViewMapper> ViewMapperList { get; }

        public ValdetorActionStepViewFactory(IEnumerable<IValdetorActionStepViewMapperList> mapperLists)
        {
            ViewMapperList = mapperLists.SelectMany(x => x.Data).OrderBy(x => x.DisplayName).ToList();
        }

        public ValdetorActionStepViewMapper GetMapper(string actionStepTypeName)
        {
            return ViewMapperList.FirstOrDefault(x => string.Equals(x.ActionStepTypeName, actionStepTypeName, StringComparison.Ordinal))
                ?? new ValdetorActionStepViewMapper { DisplayName = actionStepTypeName, Hidden = true, EditorType = typeof(Error.ErrorEditor) };
        }
    }
}
