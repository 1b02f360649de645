/*
 * Registers two alert operators, case count and single value, so each can be listed, edited and
 * displayed. Both entries use AlertBlockType, sit in the "Count" category, are not hidden, and
 * share AlertGenericDisplay as their view. Each has its own editor type. The list is built once in
 * the constructor and exposed through a getter-only property, so the reference is fixed but the
 * list contents can still change.
 */
using System;
using System.Collections.Generic;
using valdetor.AlertViews.Count.CaseCount;
using valdetor.AlertViews.Count.SingleValue;
using valdetor.BlockViews;
using valdetor.Engine.Blocks.AlertOperators;
using valdetor.Studio.Types;

namespace valdetor.AlertViews
{
    public class ValdetorViewMapperList : IValdetorViewMapperList
    {
        /// <summary>
        /// List of Block Views that need to be registered when the DLL is loaded
        /// </summary>
        public List<ValdetorViewMapper> Data { get; }

        /// <summary>
        /// Default Constructor.  This is used to create the block View List
        /// </summary>
        public ValdetorViewMapperList()
        {
            // OperatorName comes from nameof on the same class as OperatorType, so the name and
            // the type stay matched if the class is renamed.
            Data = new List<ValdetorViewMapper>
            {
                new ValdetorViewMapper()
                {
                    Hidden = false,
                    Category = "Count",
                    Description = "Alert user when case count condition is met.",
                    DisplayName = "Case count alert",
                    BlockType = EBlockType.AlertBlockType,
                    OperatorName = nameof(AlertOperatorCaseCount),
                    OperatorType = typeof(AlertOperatorCaseCount),
                    EditorType = typeof(AlertOperatorCaseCountEditor),
                    ViewType = typeof(AlertGenericDisplay)
                },

                new ValdetorViewMapper()
                {
                    Hidden = false,
                    Category = "Count",
                    Description = "Alert user when single value condition is met.",
                    DisplayName = "Single value alert",
                    BlockType = EBlockType.AlertBlockType,
                    OperatorName = nameof(AlertOperatorSingleValueSelector),
                    OperatorType = typeof(AlertOperatorSingleValueSelector),
                    ViewType = typeof(AlertGenericDisplay),
                    EditorType = typeof(AlertOperatorSingleValueSelectorEditor)
                }
            };
        }
    }
}
