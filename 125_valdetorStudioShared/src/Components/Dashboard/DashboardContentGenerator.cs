/*
 * Builds Blazor RenderFragments for dashboard panels. GeneratePanelContent is the public entry
 * point. From null checks and the block's HasError/HasWarning flags it chooses one of three
 * shapes: a normal panel, an error panel or a no-data panel. Each shape wraps a header fragment
 * from GeneratePanelHeader and a body fragment inside PanelContentComponent. The ids, display name
 * and debug/read-only flags given to the constructor are set only there, and every fragment
 * forwards them as component parameters. Values such as block settings and text colour are
 * computed when a fragment is generated, while the builder lambdas run later, when Blazor renders
 * them.
 */
using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Components;
using valdetor.Engine.Blocks;
using valdetor.Shared.Enums;
using valdetor.Studio.ApplicationThemeManager;
using valdetor.Studio.Blazor.SimpleComponents.Error;
using valdetor.Studio.Dashboard;
using valdetor.Studio.Dashboard.Panels.NoData;
using Newtonsoft.Json;
using Serilog;

namespace valdetor.Studio.Shared.Components.Dashboard
{
    /// <summary>
    /// Generates dashboard panel content without database persistence concerns.
    /// </summary>
    public class DashboardContentGenerator
    {
        /// <summary>
        /// CSS classes for error and no-data panels and for every GeneralErrorComponent body; a
        /// normal panel uses a shorter class list instead.
        /// </summary>
        public const string DefaultErrorPanelCss = "tw-font-Poppins tw-text-center tw-shadow-lg tw-overflow-hidden hover:tw-border-primary tw-border tw-rounded-lg tw-bg-background";

        /// <summary>
        /// Stores the rendering context; readOnlyMode reaches only the header component, and
        /// debugMode reaches only PanelContentComponent.
        /// </summary>
        public DashboardContentGenerator(Guid? projectId, Guid? tenantId, Guid? userId, string userDisplayName, bool debugMode = false, bool readOnlyMode = false)
        {
            ProjectId = projectId;
            TenantId = tenantId;
            UserId = userId;
            UserDisplayName = userDisplayName;
            DebugMode = debugMode;
            ReadOnlyMode = readOnlyMode;
        }

        public Guid? ProjectId { get; private set; }

        public Guid? TenantId { get; private set; }

        public Guid? UserId { get; private set; }

        public string UserDisplayName { get; private set; }

        public bool DebugMode { get; private set; }

        public bool ReadOnlyMode { get; }

        /// <summary>
        /// Builds the header for all three panel shapes. The try covers only the creation of the
        /// delegate; the code inside the lambda runs later, when Blazor renders it. Error and
        /// no-data panels pass Guid.Empty for referenceId; error panels also pass error = true and
        /// a null block.
        /// </summary>
        private RenderFragment GeneratePanelHeader(DashboardPanelBase panel, ValdetorDashboard dashboard, EDashboardType dashboardType, Guid referenceId, DashboardBlock dashboardBlock = null, bool error = false)
        {
            try
            {
                return (builder) =>
                {
                    // Sequence numbers are fixed literals per attribute. When the conditional
                    // attributes (3 and 9 to 11) are skipped, they leave gaps instead of shifting
                    // later numbers, which keeps Blazor's diffing stable across renders.
                    builder.OpenComponent<PanelHeaderComponent>(0);
                    builder.AddAttribute(1, nameof(PanelHeaderComponent.PanelDragHandleClass), "panel-drag-handle");
                    builder.AddAttribute(2, nameof(PanelHeaderComponent.Error), error);

                    // Guid.Empty is how error and no-data panels signal "no reference id", so
                    // their headers get no PanelReferenceId attribute.
                    if (referenceId != Guid.Empty)
                    {
                        builder.AddAttribute(3, nameof(PanelHeaderComponent.PanelReferenceId), referenceId);
                    }

                    builder.AddAttribute(4, nameof(PanelHeaderComponent.DashboardType), dashboardType);
                    // The dashboard is dereferenced here at render time, so a null dashboard fails
                    // when the fragment renders, not when it is generated.
                    builder.AddAttribute(5, nameof(PanelHeaderComponent.DashboardId), dashboard.DashboardId);
                    builder.AddAttribute(6, nameof(PanelHeaderComponent.Dashboard), dashboard);
                    builder.AddAttribute(7, nameof(PanelHeaderComponent.ReadOnlyMode), ReadOnlyMode);
                    builder.AddAttribute(8, nameof(PanelHeaderComponent.Panel), panel);

                    // Notebook attributes appear only when the block carries a notebook; error
                    // panels pass a null block, so their headers never get them.
                    if (dashboardBlock?.Notebook != null)
                    {
                        builder.AddAttribute(9, nameof(PanelHeaderComponent.NotebookId), dashboardBlock.Notebook.NotebookId);
                        builder.AddAttribute(10, nameof(PanelHeaderComponent.Notebook), dashboardBlock.Notebook);
                        builder.AddAttribute(11, nameof(PanelHeaderComponent.DashboardBlock), dashboardBlock);
                    }

                    builder.CloseComponent();
                };
            }
            catch (Exception exception)
            {
                Log.Error(exception, $"Error generating panel header: {exception.Message}");
                // Fallback header that shows the block's error message, or fixed text when there
                // is no block or no message.
                return (builder) =>
                {
                    builder.OpenElement(0, "h3");
                    builder.AddContent(1, dashboardBlock?.ErrorMessage ?? "Dashboard Block cannot be null");
                    builder.CloseElement();
                };
            }
        }

        /// <summary>
        /// Produces the component named by panel.GetDisplayComponentType(). The customPanel branch
        /// passes no BlockSettings and orders its attributes differently; both branches need a
        /// non-null panel when rendered.
        /// </summary>
        public RenderFragment GeneratePanelBody(DashboardPanelBase panel, DashboardBlock dashboardBlock, EDashboardType dashboardType, ValdetorNotebook notebook, bool customPanel = false, Dictionary<string, object> extraParameters = null)
        {
            if (customPanel)
            {
                return (builder) =>
                {
                    builder.OpenComponent(0, panel.GetDisplayComponentType());
                    builder.AddAttribute(1, nameof(DashboardPanelComponentBase.DashboardBlock), dashboardBlock);
                    builder.AddAttribute(2, nameof(DashboardPanelComponentBase.DashboardPanel), panel);
                    builder.AddAttribute(3, nameof(DashboardPanelComponentBase.ProjectId), ProjectId);
                    builder.AddAttribute(4, nameof(DashboardPanelComponentBase.TenantId), TenantId);
                    builder.AddAttribute(5, nameof(DashboardPanelComponentBase.UserId), UserId);
                    builder.AddAttribute(6, nameof(DashboardPanelComponentBase.Notebook), notebook);
                    builder.AddAttribute(7, nameof(DashboardPanelComponentBase.UserDisplayName), UserDisplayName);
                    builder.AddAttribute(8, nameof(DashboardPanelComponentBase.ExtraParameters), extraParameters);
                    builder.AddAttribute(9, nameof(DashboardPanelComponentBase.IsNotebookDashboard), dashboardType == EDashboardType.Notebook);
                    builder.CloseComponent();
                };
            }

            // The settings are round-tripped through JSON into a fresh dictionary each time a body
            // is generated. For example, a saved string {"Limit":10} becomes one entry whose value
            // Newtonsoft returns as a long, and nested objects come back as JObject values.
            var blockSettings = new Dictionary<string, object>();
            if (dashboardBlock?.DataSelector != null)
            {
                blockSettings = JsonConvert.DeserializeObject<Dictionary<string, object>>(dashboardBlock.DataSelector.SaveSettingsToString());
            }

            // blockSettings is captured by value at this point, so a later change to the data
            // selector shows up only after the body is generated again.
            return (builder) =>
            {
                builder.OpenComponent(0, panel.GetDisplayComponentType());
                builder.AddAttribute(1, nameof(DashboardPanelComponentBase.DashboardPanel), panel);
                builder.AddAttribute(2, nameof(DashboardPanelComponentBase.DashboardBlock), dashboardBlock);
                builder.AddAttribute(3, nameof(DashboardPanelComponentBase.BlockSettings), blockSettings);
                builder.AddAttribute(4, nameof(DashboardPanelComponentBase.ProjectId), ProjectId);
                builder.AddAttribute(5, nameof(DashboardPanelComponentBase.TenantId), TenantId);
                builder.AddAttribute(6, nameof(DashboardPanelComponentBase.UserId), UserId);
                builder.AddAttribute(7, nameof(DashboardPanelComponentBase.Notebook), notebook);
                builder.AddAttribute(8, nameof(DashboardPanelComponentBase.UserDisplayName), UserDisplayName);
                builder.AddAttribute(9, nameof(DashboardPanelComponentBase.ExtraParameters), extraParameters);
                builder.AddAttribute(10, nameof(DashboardPanelComponentBase.IsNotebookDashboard), dashboardType == EDashboardType.Notebook);
                builder.CloseComponent();
            };
        }

        /// <summary>
        /// Chooses the panel shape in this order. First, unless customPanel is set, a missing block
        /// or panel gives an error panel. Next, a block with an error or a warning gives a no-data
        /// panel when its parent's output view has zero rows, and an error panel otherwise. All
        /// other cases get a normal header plus body.
        /// </summary>
        public RenderFragment GeneratePanelContent(DashboardPanelBase panel, ValdetorDashboard dashboard, EDashboardType dashboardType, ValdetorNotebook notebook, DashboardBlock dashboardBlock, string additionalMessage = null, bool hasWarning = false, bool customPanel = false, Dictionary<string, object> extraParameters = null)
        {
            // A new id on every call, shared by the header and PanelContentComponent so both refer
            // to the same panel instance; regenerating the content yields a different id.
            var referenceId = Guid.NewGuid();
            // With customPanel set, null block and panel are not checked here; a null block passes
            // the flag checks below as false.
            if (!customPanel)
            {
                if (dashboardBlock == null || panel == null)
                {
                    return GenerateErrorPanel(dashboardBlock, panel, dashboard, dashboardType, additionalMessage, hasWarning);
                }
            }

            // The ?. with == true treats a null block as having neither flag.
            if (dashboardBlock?.HasError == true || dashboardBlock?.HasWarning == true)
            {
                // If ParentBlock, OutputCaseView or Rows is null, the lifted comparison null < 1
                // is false. For example, a block with HasError and no ParentBlock gets the error
                // panel, while one whose parent view has 0 rows gets the no-data panel.
                if (dashboardBlock?.ParentBlock?.OutputCaseView?.Rows.Count < 1)
                {
                    return GenerateNoDataPanel(dashboardBlock, panel, dashboard, dashboardType);
                }

                return GenerateErrorPanel(dashboardBlock, panel, dashboard, dashboardType, additionalMessage, hasWarning);
            }

            var headerFragment = GeneratePanelHeader(panel, dashboard, dashboardType, referenceId, dashboardBlock);
            var bodyFragment = GeneratePanelBody(panel, dashboardBlock, dashboardType, notebook, customPanel, extraParameters);

            // The theme's "headertext" colour is the default. A non-null "PanelTextColor" entry in
            // ExtraOptions overrides it and is turned into text through string interpolation; the
            // error and no-data builders repeat the same rule.
            var panelTextColor = ApplicationTheme.GetHexColorFromName("headertext");
            if (panel.ExtraOptions?.TryGetValue("PanelTextColor", out var textColor) == true && textColor != null)
            {
                panelTextColor = $"{textColor}";
            }

            return (builder) =>
            {
                // Only the normal shape passes PanelReferenceId and the lighter "tw-bg-background
                // tw-border" class.
                builder.OpenComponent<PanelContentComponent>(0);
                builder.AddAttribute(1, nameof(PanelContentComponent.PanelBaseReference), panel);
                builder.AddAttribute(2, nameof(PanelContentComponent.TextColor), panelTextColor);
                builder.AddAttribute(3, nameof(PanelContentComponent.DebugMode), DebugMode);
                builder.AddAttribute(4, nameof(PanelContentComponent.PanelReferenceId), referenceId);
                builder.AddAttribute(5, nameof(PanelContentComponent.CssClass), "tw-bg-background tw-border");
                builder.AddAttribute(6, nameof(PanelContentComponent.HeaderContent), headerFragment);
                builder.AddAttribute(7, nameof(PanelContentComponent.BodyContent), bodyFragment);
                builder.CloseComponent();
            };
        }

        /// <summary>
        /// Reached with a null panel or block as well, hence the ?. on panel below. The header is
        /// built with Guid.Empty, no block and error = true, so it carries neither a reference id
        /// nor notebook attributes.
        /// </summary>
        private RenderFragment GenerateErrorPanel(DashboardBlock dashboardBlock, DashboardPanelBase panel, ValdetorDashboard dashboard, EDashboardType dashboardType, string additionalMessage = null, bool isWarning = false, bool customPanel = false)
        {
            var headerFragment = GeneratePanelHeader(panel, dashboard, dashboardType, Guid.Empty, null, true);
            // The body message comes from the block's own flags when it has them, and from the
            // caller's additionalMessage and isWarning otherwise.
            var bodyFragment = GenerateErrorPanelContent(dashboardBlock, additionalMessage, isWarning);

            var panelTextColor = ApplicationTheme.GetHexColorFromName("headertext");
            if (panel?.ExtraOptions?.TryGetValue("PanelTextColor", out var textColor) == true && textColor != null)
            {
                panelTextColor = $"{textColor}";
            }

            return (builder) =>
            {
                builder.OpenComponent<PanelContentComponent>(0);
                builder.AddAttribute(1, nameof(PanelContentComponent.PanelBaseReference), panel);
                builder.AddAttribute(2, nameof(PanelContentComponent.TextColor), panelTextColor);
                builder.AddAttribute(3, nameof(PanelContentComponent.DebugMode), DebugMode);
                builder.AddAttribute(4, nameof(PanelContentComponent.CssClass), DefaultErrorPanelCss);
                builder.AddAttribute(5, nameof(PanelContentComponent.HeaderContent), headerFragment);
                builder.AddAttribute(6, nameof(PanelContentComponent.BodyContent), bodyFragment);
                builder.CloseComponent();
            };
        }

        /// <summary>
        /// Used when a block reports an error or warning but its parent produced zero rows. Unlike
        /// the error panel, the header keeps the block, so it can show notebook attributes, and its
        /// error flag stays false.
        /// </summary>
        private RenderFragment GenerateNoDataPanel(DashboardBlock dashboardBlock, DashboardPanelBase panel, ValdetorDashboard dashboard, EDashboardType dashboardType)
        {
            var headerFragment = GeneratePanelHeader(panel, dashboard, dashboardType, Guid.Empty, dashboardBlock);
            var blockSettings = new Dictionary<string, object> { };
            var settingsString = dashboardBlock?.DataSelector?.SaveSettingsToString();

            // Here a null or whitespace settings string leaves blockSettings as an empty
            // dictionary rather than being deserialized.
            if (!string.IsNullOrWhiteSpace(settingsString))
            {
                blockSettings = JsonConvert.DeserializeObject<Dictionary<string, object>>(settingsString);
            }

            // The cast gives the lambda a type so it can be stored in a var and passed as
            // BodyContent.
            var bodyFragment = (RenderFragment)((builder) =>
            {
                builder.OpenComponent(0, typeof(NoDataDashboardComponent));
                builder.AddAttribute(1, nameof(NoDataDashboardComponent.DashboardBlock), dashboardBlock);
                builder.AddAttribute(2, nameof(NoDataDashboardComponent.DashboardPanel), panel);
                builder.AddAttribute(3, nameof(NoDataDashboardComponent.BlockSettings), blockSettings);
                builder.CloseComponent();
            });

            var panelTextColor = ApplicationTheme.GetHexColorFromName("headertext");

            if (panel.ExtraOptions?.TryGetValue("PanelTextColor", out var textColor) == true && textColor != null)
            {
                panelTextColor = $"{textColor}";
            }

            return (builder) =>
            {
                builder.OpenComponent<PanelContentComponent>(0);
                builder.AddAttribute(1, nameof(PanelContentComponent.TextColor), panelTextColor);
                builder.AddAttribute(2, nameof(PanelContentComponent.DebugMode), DebugMode);
                builder.AddAttribute(3, nameof(PanelContentComponent.PanelBaseReference), panel);
                builder.AddAttribute(4, nameof(PanelContentComponent.CssClass), DefaultErrorPanelCss);
                builder.AddAttribute(5, nameof(PanelContentComponent.HeaderContent), headerFragment);
                builder.AddAttribute(6, nameof(PanelContentComponent.BodyContent), bodyFragment);
                builder.CloseComponent();
            };
        }

        /// <summary>
        /// Picks the body by precedence: noData, then a missing block, then a warning, then an
        /// error, then the caller's message. A block with both flags shows only its warning text.
        /// If building a fragment throws, the exception is logged and the caller receives null
        /// instead of a fragment.
        /// </summary>
        private RenderFragment GenerateErrorPanelContent(DashboardBlock dashboardBlock, string message = null, bool isWarning = false, bool noData = false)
        {
            try
            {
                if (noData)
                {
                    return (builder) =>
                    {
                        builder.OpenComponent<GeneralErrorComponent>(0);
                        builder.AddAttribute(1, nameof(GeneralErrorComponent.CssClass), DefaultErrorPanelCss);
                        builder.AddAttribute(2, nameof(GeneralErrorComponent.Title), "No Data");
                        builder.AddAttribute(3, nameof(GeneralErrorComponent.IsInformation), true);
                        builder.CloseComponent();
                    };
                }

                // With no block, only the caller's message is shown and logged, and that message
                // may be null.
                if (dashboardBlock == null)
                {
                    Log.Warning(message);
                    return (builder) =>
                    {
                        builder.OpenComponent<GeneralErrorComponent>(0);
                        builder.AddAttribute(1, nameof(GeneralErrorComponent.CssClass), DefaultErrorPanelCss);
                        builder.AddAttribute(2, nameof(GeneralErrorComponent.AdditionalMessage), message);
                        builder.CloseComponent();
                    };
                }

                // The warning branch is checked before the error branch, so WarningMessage wins
                // whenever both flags are set.
                if (dashboardBlock.HasWarning)
                {
                    Log.Warning(dashboardBlock.WarningMessage);
                    return (builder) =>
                    {
                        builder.OpenComponent<GeneralErrorComponent>(0);
                        builder.AddAttribute(1, nameof(GeneralErrorComponent.CssClass), DefaultErrorPanelCss);
                        builder.AddAttribute(2, nameof(GeneralErrorComponent.AdditionalMessage), dashboardBlock.WarningMessage);
                        builder.AddAttribute(3, nameof(GeneralErrorComponent.IsWarning), true);
                        builder.CloseComponent();
                    };
                }

                // The exception object is passed on so GeneralErrorComponent can show its details;
                // IsWarning is read at render time and was false when this branch was chosen.
                if (dashboardBlock.HasError)
                {
                    Log.Warning(dashboardBlock.ErrorMessage);
                    return (builder) =>
                    {
                        builder.OpenComponent<GeneralErrorComponent>(0);
                        builder.AddAttribute(1, nameof(GeneralErrorComponent.AdditionalMessage), dashboardBlock.ErrorMessage);
                        builder.AddAttribute(2, nameof(GeneralErrorComponent.CssClass), DefaultErrorPanelCss);
                        builder.AddAttribute(3, nameof(GeneralErrorComponent.Exception), dashboardBlock.ErrorException);
                        builder.AddAttribute(4, nameof(GeneralErrorComponent.IsWarning), dashboardBlock.HasWarning);
                        builder.CloseComponent();
                    };
                }

                // Reached with a block that has neither flag. For example, GeneratePanelContent
                // called with a block but a null panel ends here, showing additionalMessage and
                // hasWarning.
                return (builder) =>
                {
                    builder.OpenComponent<GeneralErrorComponent>(0);
                    builder.AddAttribute(1, nameof(GeneralErrorComponent.CssClass), DefaultErrorPanelCss);
                    builder.AddAttribute(2, nameof(GeneralErrorComponent.AdditionalMessage), message);
                    builder.AddAttribute(3, nameof(GeneralErrorComponent.IsWarning), isWarning);
                    builder.CloseComponent();
                };
            }
            catch (Exception exception)
            {
                Log.Error(exception, exception.Message);
                return null;
            }
        }
    }
}
