using System;

namespace valdetor.ActionViews.Triggers
{
    /// <summary>
    /// One row of the trigger picker: which ActionTriggerType (by name) an editor component edits.
    /// </summary>
    public class ValdetorActionTriggerViewMapper
    {
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public string Category { get; set; }
        public string ActionTriggerTypeName { get; set; }
        public Type EditorType { get; set; }
    }
}
