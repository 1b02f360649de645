using System;

namespace valdetor.ActionViews.Steps
{
    /// <summary>
    /// One row of the step picker: which ActionStepBase type an editor component edits, and how
    /// the picker shows it.
    /// </summary>
    public class ValdetorActionStepViewMapper
    {
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public string Category { get; set; }
        public bool Hidden { get; set; }
        public bool DevOnly { get; set; }
        public bool RequiresPreRelease { get; set; }
        public Type ActionStepType { get; set; }
        public Type EditorType { get; set; }

        /// <summary>
        /// The name a step is stored under (its GetActionStepTypeName, which is the class name).
        /// </summary>
        public string ActionStepTypeName => ActionStepType?.Name;
    }
}
