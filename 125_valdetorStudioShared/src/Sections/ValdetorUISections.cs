/*
 * Exposes five static SectionContent instances, one per named layout region, so any component
 * referring to a field by name gets the same shared object.
 */
using Microsoft.AspNetCore.Components.Sections;

namespace valdetor.Studio.Shared.Sections
{
    public static class ValdetorUISections
    {
        public static SectionContent DashboardLayoutTitleBar = new SectionContent();

        public static SectionContent DashboardLayoutSideBar = new SectionContent();

        public static SectionContent InvestigationLayoutSideBar = new SectionContent();

        public static SectionContent ValdetorLayoutAppSideBar = new SectionContent();
        public static SectionContent ValdetorLayoutAppHeader = new SectionContent();
    }
}
