/*
 * Extension that creates a new T through its parameterless constructor and copies each writable
 * public property value of obj onto it, sharing reference values instead of cloning them.
 */
namespace valdetor.SolutionIO.Helpers;

using System.Reflection;

internal static class CopyHelper
{
    public static T ShallowCopy<T>(this T obj)
    {
        ArgumentNullException.ThrowIfNull(obj, "obj");

        PropertyInfo[] properties = obj.GetType().GetProperties();
        T copy = Activator.CreateInstance<T>();
        foreach (var property in properties)
        {
            if (property.CanWrite)
            {
                property.SetValue(copy, property.GetValue(obj, null), null);
            }
        }
        return copy;
    }
}
