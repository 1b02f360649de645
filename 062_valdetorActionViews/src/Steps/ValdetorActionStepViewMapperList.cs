using System.Collections.Generic;
using valdetor.ActionViews.Steps.DataDesigner;
using valdetor.ActionViews.Steps.Email.AiIntelligenceReport;
using valdetor.ActionViews.Steps.Email.Alert;
using valdetor.ActionViews.Steps.Email.ErrorWarningReport;
using valdetor.ActionViews.Steps.InsightsReport;
using valdetor.ActionViews.Steps.GrcReport;
using valdetor.ActionViews.Steps.ProcessAnalystReport;
using valdetor.ActionViews.Steps.Report;
using valdetor.ActionViews.Steps.SavePackage;
using valdetor.ActionViews.Steps.Script;
using valdetor.ActionViews.Steps.SopFramework;
using valdetor.ActionViews.Steps.Teams;
using valdetor.Email.ActionSteps;
using valdetor.Engine.Actions.Package;
using valdetor.Engine.Actions.Steps;
using valdetor.Studio.ActionSteps;
using valdetor.Studio.ActionSteps.AIReports.Grc;
using valdetor.Studio.ActionSteps.AIReports.ProcessAnalyst;
using valdetor.Studio.ActionSteps.AIReports.Sop;

namespace valdetor.ActionViews.Steps
{
    /// <summary>
    /// The action steps the studio offers, each with the editor that configures it; names,
    /// categories and descriptions as the actions assistant (002 ActionsExplorerPlugin) lists them.
    /// </summary>
    public class ValdetorActionStepViewMapperList : IValdetorActionStepViewMapperList
    {
        public List<ValdetorActionStepViewMapper> Data { get; } = new()
        {
            new() { DisplayName = "AI Insights Report", Category = "Report", ActionStepType = typeof(ActionStepInsightsReport), EditorType = typeof(ActionStepInsightsReportEditor),
                Description = "Generates a comprehensive process analysis with 9 sections including metrics, bottlenecks, variants, and trends. Creates both HTML and PDF reports." },
            new() { DisplayName = "AI Process Analyst Report", Category = "Report", ActionStepType = typeof(ActionStepProcessAnalystReport), EditorType = typeof(ActionStepProcessAnalystReportEditor),
                Description = "Generates executive-ready improvement recommendations with quantified business impact and effort/impact matrix." },
            new() { DisplayName = "AI GRC Report", Category = "Report", ActionStepType = typeof(ActionStepGrcReport), EditorType = typeof(ActionStepGrcReportEditor),
                Description = "Compliance violations and risk assessment by analyzing enrichment control columns. Helps identify governance, risk, and compliance issues." },
            new() { DisplayName = "AI SOP Framework", Category = "Report", ActionStepType = typeof(ActionStepSopFramework), EditorType = typeof(ActionStepSopFrameworkEditor),
                Description = "Generates an editable Word document with Standard Operating Procedure structure based on discovered process." },
            new() { DisplayName = "AI Automatic Report", Category = "Email", ActionStepType = typeof(ActionStepAIAutoReport), EditorType = typeof(ActionStepAIAutoReportEditor),
                Description = "Delivers operational insights to your organization using AI to analyze notebooks and generate executive summaries." },
            new() { DisplayName = "AI Dashboard Report", Category = "Email", ActionStepType = typeof(AiIntelligenceReportActionStep), EditorType = typeof(AiIntelligenceReportEditor),
                Description = "Emails an AI dashboard of the project to valdetor users and external addresses." },
            new() { DisplayName = "Error & Warning Report Email", Category = "Email", ActionStepType = typeof(ErrorWarningReportEmailActionStep), EditorType = typeof(ValdetorErrorWarningReportEmailEditor),
                Description = "Generates email reports of all errors and warnings from executed notebooks. Useful for monitoring automated processes." },
            new() { DisplayName = "Alert Email", Category = "Email", ActionStepType = typeof(AlertEmailActionStep), EditorType = typeof(ValdetorAlertEmailEditor),
                Description = "Emails the alerts a notebook raised." },
            new() { DisplayName = "Teams Notification", Category = "Email", ActionStepType = typeof(TeamsNotificationActionStep), EditorType = typeof(ActionStepTeamsNotificationEditor),
                Description = "Sends a plain message with a title to a Teams webhook." },
            new() { DisplayName = "Python Script", Category = "Code", ActionStepType = typeof(ActionStepPythonScript), EditorType = typeof(ValdetorScriptEditor),
                Description = "Allows running custom Python scripts against data. Great for custom analytics, data transformations, or integrations." },
            new() { DisplayName = "Run Data Designer Project", Category = "Misc", ActionStepType = typeof(ActionStepRunDataDesigner), EditorType = typeof(ActionStepDataDesignerProjectEditor),
                Description = "Executes a Data Designer project to refresh or transform data. Use for scheduled ETL workflows." },
            new() { DisplayName = "Save Package", Category = "Misc", ActionStepType = typeof(ActionStepSavePackage), EditorType = typeof(ActionStepSavePackageEditor),
                Description = "Saves the action's executed notebooks as a package that the actions history offers for download." },
        };
    }
}
