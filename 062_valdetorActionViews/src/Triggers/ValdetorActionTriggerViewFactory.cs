using System;
using System.Collections.Generic;
using System.Linq;

namespace valdetor.ActionViews.Triggers
{
    /// <summary>
    /// Holds the registered trigger mappers and finds the one for a trigger type name; a name that
    /// no row matches gets the error editor.
    /// </summary>
    public class ValdetorActionTriggerViewFactory
    {
        public List<ValdetorActionTriggerViewMapper> ViewMapperList { get; }

        public ValdetorActionTriggerViewFactory(IEnumerable<IValdetorActionTriggerViewMapperList> mapperLists)
        {
            ViewMapperList = mapperLists.SelectMany(x => x.Data).OrderBy(x => x.DisplayName).ToList();
        }

        public ValdetorActionTriggerViewMapper GetMapper(string actionTriggerTypeName)
        {
            return ViewMapperList.FirstOrDefault(x => string.Equals(x.ActionTriggerTypeName, actionTriggerTypeName, StringComparison.Ordinal))
                ?? new ValdetorActionTriggerViewMapper { DisplayName = actionTriggerTypeName, EditorType = typeof(Error.ErrorEditor) };
        }
    }
}
