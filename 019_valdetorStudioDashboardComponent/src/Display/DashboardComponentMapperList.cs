/*
 * Builds a lookup of the dashboard component kinds that can be placed, keyed by each enum member's
 * name. Each entry pairs a component class with its options class, a default footprint in grid
 * cells and a ready-made options object to start from. The whole map is built in the constructor,
 * so each new instance holds its own fresh default option objects rather than shared ones.
 */
namespace valdetor.Studio.DashboardComponents.Display
{
    using System.Collections.Generic;

    public class DashboardComponentMapperList
    {
        /// <summary>
        /// Keys are the ToString() names of EDisplayDashboardComponentTypes members, so a lookup
        /// must use that exact string. The property has no setter, but callers can still change the
        /// dictionary itself.
        /// </summary>
        public Dictionary<string, DisplayDashboardComponentDetails> DefaultComponentDetails { get; }

        public DashboardComponentMapperList()
        {
            var component = new Dictionary<string, DisplayDashboardComponentDetails>();
            // Add throws if a key repeats, so each enum name can be registered only once.
            component.Add(EDisplayDashboardComponentTypes.SingleNumber.ToString(), new DisplayDashboardComponentDetails
            { 
                DefaultSizeX = 1, 
                DefaultSizeY = 1, 
                ComponentType = typeof(SingleNumber.DisplaySingleNumber),
                ComponentOptionsType = typeof(SingleNumber.DisplaySingleNumberOptions),
                DefaultOptions = new SingleNumber.DisplaySingleNumberOptions()
                {
                    Title = "Dashboard 1",
                    ValueColor = "#2196F3",
                    Icon = "svg/bulb-yellow.svg",
                }
            });

            component.Add(EDisplayDashboardComponentTypes.Grid.ToString(), new DisplayDashboardComponentDetails
            {
                DefaultSizeX = 3,
                DefaultSizeY = 3,
                ComponentType = typeof(Grid.DisplayGrid),
                ComponentOptionsType = typeof(Grid.DisplayGridOptions),
                DefaultOptions = new Grid.DisplayGridOptions()
                {
                    ColumnNames = new List<string>() { "xValue", "yValue", "yValue1" },
                    AutoFit = false,
                    AllowPaging = true,
                }
            });

            // There is no initializer here, so these options start with whatever defaults the
            // options class itself sets.
            component.Add(EDisplayDashboardComponentTypes.Insights.ToString(), new DisplayDashboardComponentDetails
            {
                DefaultSizeX = 2,
                DefaultSizeY = 4,
                ComponentType = typeof(Insights.DisplayInsights),
                ComponentOptionsType = typeof(Insights.DisplayInsightsOptions),
                DefaultOptions = new Insights.DisplayInsightsOptions()
            });

            component.Add(EDisplayDashboardComponentTypes.Opportunities.ToString(), new DisplayDashboardComponentDetails
            {
                DefaultSizeX = 2,
                DefaultSizeY = 4,
                ComponentType = typeof(Opportunity.DisplayOpportunities),
                ComponentOptionsType = typeof(Opportunity.DisplayOpportunitiesOptions),
                DefaultOptions = new Opportunity.DisplayOpportunitiesOptions()
            });

            this.DefaultComponentDetails = component;
        }
    }
}
