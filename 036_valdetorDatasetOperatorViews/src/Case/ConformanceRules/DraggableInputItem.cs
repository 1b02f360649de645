/*
 * Wraps a conformance rule and gives it a new Guid at construction, so two wrappers of the same
 * rule still have different Ids.
 */
using System;
using valdetor.Engine.Enrichment;

namespace valdetor.DatasetOperatorViews.Case.ConformanceRules
{
    public class DraggableInputItem
    {
        public Guid Id { get; set; }
        public ConformanceRule ConformanceRule { get; set; }

        public DraggableInputItem(ConformanceRule conformanceRule)
        {
            Id = Guid.NewGuid();
            ConformanceRule = conformanceRule;
        }
    }
}
