/*
 * Holds a name with a lower and upper bound of any type T, all changeable after construction.
 */
namespace valdetor.Engine.Enrichment
{
    public class NamedRange<T>
    {
        /// <summary>
        /// Stores the arguments as given, without checking their order or nulls.
        /// </summary>
        public NamedRange(string name, T lowerRange, T upperRange)
        {
            Name = name;
            LowerRange = lowerRange;
            UpperRange = upperRange;
        }

        public string Name { get; set; }

        public T LowerRange { get; set; }

        public T UpperRange { get; set; }
    }
}
