/*
 * Marks a property, at most once and inherited by overrides, as a query-string parameter; Name
 * stays null unless passed to the constructor.
 */
using System;

namespace valdetor.Shared.Services.Link
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public sealed class QueryStringParameterAttribute : Attribute
    {
        public QueryStringParameterAttribute()
        {
        }

        public QueryStringParameterAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
