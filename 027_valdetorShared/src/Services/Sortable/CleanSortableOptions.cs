using System.Collections.Generic;
using System.Text.Json;

namespace valdetor.Shared.Services.Sortable
{
    /// <summary>
    /// Turns an options object into the set of options the drag-sort script receives: only the
    /// members that are set, named as the script names them (camelCase).
    /// </summary>
    public static class CleanSortableOptions
    {
        public static Dictionary<string, object> RemoveNulls(object options)
        {
            var clean = new Dictionary<string, object>();
            if (options == null)
            {
                return clean;
            }
            foreach (var property in options.GetType().GetProperties())
            {
                var value = property.GetValue(options);
                if (value != null)
                {
                    clean[JsonNamingPolicy.CamelCase.ConvertName(property.Name)] = value;
                }
            }
            return clean;
        }
    }
}
