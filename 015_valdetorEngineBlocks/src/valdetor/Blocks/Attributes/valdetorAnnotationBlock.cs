/*
 * Declares two class-level attributes that attach usage guidance and worked examples to operator
 * types; neither is inherited by subclasses.
 */
namespace valdetor.Blocks.Attributes
{
    using System;

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public class OperatorDocumentationAttribute: Attribute
    {
        public string WhenToUse { get; set; }
        public string WhenNotToUse { get; set; }
        public string[] Tips { get; set; }
        public string[] RelatedOperators { get; set; }
        public string[] CommonUseCases { get; set; }
        public OperatorDocumentationAttribute()
        {
        }
    }

    /// <summary>
    /// AllowMultiple lets one operator carry several examples, and each use must set Name,
    /// Description and Json.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public class OperatorExampleAttribute : Attribute
    {
        public required string Name { get; set; }
        public required string Description { get; set; }
        public required string Json { get; set; }
        public OperatorExampleAttribute()
        {
        }
    }
}
