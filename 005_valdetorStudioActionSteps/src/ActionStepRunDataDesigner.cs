/*
 * Runs a Data Designer project build for the tenant named in the run's parameters and reports the
 * outcome through an ActionStepExecuteResult. ProjectName and TargetName are filled by
 * LoadSettings from stored JSON and written back by SaveSettings. Execute checks its inputs,
 * resolves the tenant and project directories, runs the command-line build and copies its text
 * into Notes.
 */
using System;
using System.Text.Json;
using System.Threading.Tasks;
using valdetor.DataDesigner.Common;
using valdetor.Engine.Actions;
using valdetor.Engine.Actions.Models;
using valdetor.Studio.Types;
using Newtonsoft.Json;

namespace valdetor.Studio.ActionSteps
{
    public class ActionStepRunDataDesigner : ActionStepBase
    {
        public string ProjectName { get; set; }

        public string TargetName { get; set; }

        /// <summary>
        /// Main business logic for this action step
        /// </summary>
        public override async Task<ActionStepExecuteResult> Execute(ValdetorActionData valdetorActionData,
            string parameterJson)
        {
            var stepResult = new ActionStepExecuteResult(this);

            // This check sits before the try, so a missing project stops the step without parsing
            // parameterJson; TargetName may stay null and is passed on as is.
            if (ProjectName == null)
            {
                return stepResult.AddError("ProjectName is required");
            }
            try
            {
                if (String.IsNullOrWhiteSpace(parameterJson))
                {
                    return stepResult.AddError("parameterJson is null");
                }

                var serializerOptions = new JsonSerializerOptions();
                // Default System.Text.Json options match property names case-sensitively.
                // Malformed JSON throws and is reported by the catch below, while the literal null
                // yields a null result that the next check reports.
                var executionParameters = System.Text.Json.JsonSerializer.Deserialize<ExecutionParameters>(parameterJson, serializerOptions);

                if (executionParameters == null)
                {
                    return stepResult.AddError("ExecutionParameters is null");
                }
                if (executionParameters.TenantInfo == null)
                {
                    return stepResult.AddError("executionParameters.TenantInfo == null");
                }
                // The tenant's Name selects the storage directory.
                string tenantId = executionParameters.TenantInfo.Name;

                if (CyraNexStaticInfo.LocalStorageDirectory == null)
                {
                    return stepResult.AddError("LocalStorageDirectory is not configured");
                }
                string tenantDirectory = new TenantStorageHelper(CyraNexStaticInfo.LocalStorageDirectory, tenantId).GetTenantDirectory();

                var project = new ProjectHelper(new TenantHelper(tenantDirectory).GetProjectDirectory(ProjectName));

                var buildResult = await project.BuildCommandLine(true, TargetName);

                // Notes receive the build output whether or not the build succeeded.
                stepResult.Notes = buildResult.BuildText;

                if (!buildResult.Success)
                {
                    // A failed build adds an error but does not return early, so the result still
                    // carries the build text.
                    stepResult.AddError("Error running Data Designer project: " + buildResult.ErrorMessage);
                }
            }
            catch (System.Exception error)
            {
                return stepResult.AddError("Error Running Transform: " + error.Message);
            }

            return stepResult;
        }

        

        public override System.Type GetActionStepType()
        {
            return typeof(ActionStepRunDataDesigner);
        }

        public override string GetActionStepTypeName()
        {
            return "ActionStepRunDataDesigner";
        }

        public override void LoadSettings(string jsonText)
        {
            // Deserializes a whole step instance and copies only the two settings; if the JSON is
            // the literal null, the current values stay unchanged.
            ActionStepRunDataDesigner loader = JsonConvert.DeserializeObject<ActionStepRunDataDesigner>(jsonText);

            if (loader != null)
            {
                this.ProjectName = loader.ProjectName;
                this.TargetName = loader.TargetName;
            }
        }

        public override string SaveSettings()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
