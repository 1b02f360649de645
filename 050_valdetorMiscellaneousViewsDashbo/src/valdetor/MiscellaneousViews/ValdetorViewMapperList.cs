/*
 * Registers the dashboard block types offered under the Miscellaneous category. Each
 * ValdetorViewMapper ties an operator name, and in most entries an operator type, to the component
 * that displays the block and the component that edits it. The list is built once per instance in
 * the constructor and exposed through IValdetorViewMapperList.
 */
using valdetor.BlockViews;
using valdetor.BlockViews.CommonViews.Generic;
using valdetor.Engine.Blocks.Selectors;
using valdetor.MiscellaneousViews.Dashboard;
using valdetor.Studio.Types;

namespace valdetor.MiscellaneousViews
{
    /// <summary>
    /// Holds only data: the class does nothing beyond filling Data, so adding a block type means
    /// adding one initializer entry to the list below.
    /// </summary>
    public class ValdetorViewMapperList : IValdetorViewMapperList
    {
        /// <summary>
        /// Get-only, so the reference cannot be replaced, but the list itself is mutable and
        /// holders of it can add or remove entries.
        /// </summary>
        public List<ValdetorViewMapper> Data { get; }

        public ValdetorViewMapperList()
        {
            // Nine entries, every one with Category Miscellaneous and BlockType
            // DashboardBlockType. The SelectorWorldMap, SelectorRecommendationSentence and
            // SelectorDatatable entries set no OperatorType here, so OperatorName is what
            // identifies their operator. The SelectorSingleValueFromLabel entry repeats the
            // DisplayName, Description and editor of the SelectorDatatable entry, so the two
            // differ only by OperatorName and OperatorType, and a lookup by display name cannot
            // tell them apart.
            Data = new List<ValdetorViewMapper>()
            {
                new ValdetorViewMapper()
                {
                    // Most entries share DashboardBlockDisplay as the view and differ by editor.
                    // The process map entry has its own display component, and the calculator
                    // entry uses GenericEditor rather than an editor of its own. Property order
                    // inside an initializer does not matter, as the process map entry shows by
                    // setting OperatorType before OperatorName.
                    Category = "Miscellaneous",
                    Description = "Single value dashboard block with single output.",
                    DisplayName = "Single Output Dashboard Block",
                    BlockType = EBlockType.DashboardBlockType,
                    OperatorName = "SelectorSingleValue",
                    OperatorType = typeof(SelectorSingleValue),
                    ViewType = typeof(DashboardBlockDisplay),
                    EditorType = typeof(SingleValueDashboardBlockEditor)
                },
                new ValdetorViewMapper
                {
                    Category = "Miscellaneous",
                    Description = "Enables user to place a multi-value dashboard block",
                    DisplayName = "Multi-Value Dashboard Block",
                    BlockType = EBlockType.DashboardBlockType,
                    OperatorName = "SelectorMultiColumns",
                    OperatorType = typeof(SelectorMultiColumns),
                    ViewType = typeof(DashboardBlockDisplay),
                    EditorType = typeof(MultiValueDatatableDashboardBlockEditor)
                },
                new ValdetorViewMapper
                {
                    Category = "Miscellaneous",
                    Description = "Enables user to place a process map dashboard block",
                    DisplayName = "Process Map Dashboard Block",
                    BlockType = EBlockType.DashboardBlockType,
                    OperatorType = typeof(SelectorCaseView),
                    OperatorName = "SelectorCaseView",
                    ViewType = typeof(ProcessMapDashboardBlockDisplay),
                    EditorType = typeof(ProcessMapDashboardBlockEditor)
                },
                new ValdetorViewMapper
                {
                    Category = "Miscellaneous",
                    Description = "Enables user to place a world map dashboard block",
                    DisplayName = "World Map Dashboard Block",
                    BlockType = EBlockType.DashboardBlockType,
                    OperatorName = "SelectorWorldMap",
                    ViewType = typeof(DashboardBlockDisplay),
                    EditorType = typeof(WorldMapDashboardBlockEditor)
                },
                new ValdetorViewMapper
                {
                    Category = "Miscellaneous",
                    Description = "Enables users to place recommendations on dashboard",
                    DisplayName = "Recommendation Dashboard Block",
                    BlockType = EBlockType.DashboardBlockType,
                    OperatorName = "SelectorRecommendation",
                    OperatorType = typeof(SelectorRecommendation),
                    ViewType = typeof(DashboardBlockDisplay),
                    EditorType = typeof(RecommendationDashboardBlockEditor)
                },
                new ValdetorViewMapper
                {
                    Category = "Miscellaneous",
                    Description = "Enables users to place recommendation sentences on dashboard",
                    DisplayName = "Recommendation Sentence Dashboard Block",
                    BlockType = EBlockType.DashboardBlockType,
                    OperatorName = "SelectorRecommendationSentence",
                    ViewType = typeof(DashboardBlockDisplay),
                    EditorType = typeof(RecommendationSentenceDashboardBlockEditor)
                },
                new ValdetorViewMapper
                {
                    Category = "Miscellaneous",
                    Description = "Enables user to place a datatable based dashboard block",
                    DisplayName = "Datatable Dashboard Block",
                    BlockType = EBlockType.DashboardBlockType,
                    OperatorName = "SelectorDatatable",
                    ViewType = typeof(DashboardBlockDisplay),
                    EditorType = typeof(DatatableDashboardBlockEditor)
                },
                new ValdetorViewMapper
                {
                    Category = "Miscellaneous",
                    Description = "Enables user to place a datatable based dashboard block",
                    DisplayName = "Datatable Dashboard Block",
                    BlockType = EBlockType.DashboardBlockType,
                    OperatorName = "SelectorSingleValueFromLabel",
                    OperatorType = typeof(SelectorSingleValueFromLabel),
                    ViewType = typeof(DashboardBlockDisplay),
                    EditorType = typeof(DatatableDashboardBlockEditor)
                },
                new ValdetorViewMapper
                {
                    Category = "Miscellaneous",
                    Description = "Enables users to place calcualtorviews on dashboard",
                    DisplayName = "Calculator Dashboard Block",
                    BlockType = EBlockType.DashboardBlockType,
                    OperatorName = "SelectorFullCalculator",
                    OperatorType = typeof(SelectorFullCalculator),
                    ViewType = typeof(DashboardBlockDisplay),
                    EditorType = typeof(GenericEditor)
                }
            };
        }
    }
}
