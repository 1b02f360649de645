/*
 * Two per-project theme settings are kept as indented JSON strings under the keys
 * "ApplicationColors" and "ChartColors". Every method opens a new ValdetorDatabase for the given
 * userId before it touches the settings. Each save method looks the key up first and then either
 * updates the stored value or adds a new setting. The load methods return null when nothing is
 * stored and otherwise deserialize the JSON back into the type that was saved. The delete methods
 * remove a setting by key.
 */
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Implementation;
using Newtonsoft.Json;

namespace valdetor.Studio.Helpers
{

    public class ProjectSettingsHelper
    {
        public static async Task SaveApplicationColorsSettings(Guid projectId, Dictionary<string, string> applicationColors, Guid userId)
        {
            if (applicationColors == null)
            {
                throw new ArgumentNullException($"Error unable to save application color settings. Null color list.");
            }

            // The dictionary becomes a JSON object. For example, {"Primary":"#112233"} is stored
            // as that object, written across several indented lines.
            var json = JsonConvert.SerializeObject(applicationColors, Formatting.Indented);
            var db = new ValdetorDatabase(userId, null);

            // The lookup decides between update and add, so repeated saves overwrite a single
            // setting instead of adding another one. When the setting is new, the add call also
            // passes the "Application Colors" and "Theme" strings shown.
            if (db.ProjectSettings.GetProjectSetting(projectId, "ApplicationColors") != null)
            {
                await db.ProjectSettings.UpdateProjectSettingAsync(projectId, "ApplicationColors", json);
            }
            else
            {
                await db.ProjectSettings.AddProjectSettingAsync(projectId, "ApplicationColors", "Application Colors", "Theme", null, json);
            }

            return;
        }

        public static async Task SaveApplicationChartColorsSettings(Guid projectId, IEnumerable<string> chartColors, Guid userId)
        {
            if (chartColors == null)
            {
                throw new ArgumentNullException($"Error unable to save application chart color settings. Null color list.");
            }

            // The sequence is written as a JSON array, which keeps its order. For example,
            // ["#fff","#000"] reloads in that same order.
            var json = JsonConvert.SerializeObject(chartColors, Formatting.Indented);
            var db = new ValdetorDatabase(userId, null);

            if (db.ProjectSettings.GetProjectSetting(projectId, "ChartColors") != null)
            {
                await db.ProjectSettings.UpdateProjectSettingAsync(projectId, "ChartColors", json);
            }
            else
            {
                await db.ProjectSettings.AddProjectSettingAsync(projectId, "ChartColors", "Chart Colors", "Theme", null, json);
            }

            return;
        }

        public static Dictionary<string, string>? LoadApplicationColorsSetting(Guid projectId, Guid userId)
        {
            var db = new ValdetorDatabase(userId, null);
            var jsonSetting = db.ProjectSettings.GetProjectSettingValueAsString(projectId, "ApplicationColors", null);
            if (jsonSetting == null)
                return null;

            // If the stored text is JSON null, this also returns null. Malformed text makes
            // JsonConvert throw instead.
            return JsonConvert.DeserializeObject<Dictionary<string, string>>(jsonSetting);
        }

        public static IEnumerable<string>? LoadChartColorsSetting(Guid projectId, Guid userId)
        {
            var db = new ValdetorDatabase(userId, null);
            var jsonSetting = db.ProjectSettings.GetProjectSettingValueAsString(projectId, "ChartColors", null);
            if (jsonSetting == null)
                return null;

            // The list type matches the array written by SaveApplicationChartColorsSettings. The
            // result is a List<string> exposed as IEnumerable<string>.
            return JsonConvert.DeserializeObject<List<string>>(jsonSetting);
        }

        public static async Task DeleteChartColorsSetting(Guid projectId, Guid userId)
        {
            var db = new ValdetorDatabase(userId, null);

            // Only the "ChartColors" key is removed here. The "ApplicationColors" setting is left
            // as it is.
            await db.ProjectSettings.DeleteSettingAsync(projectId, "ChartColors");
        }

        public static async Task DeleteApplicationColorsSetting(Guid projectId, Guid userId)
        {
            var db = new ValdetorDatabase(userId, null);

            await db.ProjectSettings.DeleteSettingAsync(projectId, "ApplicationColors");
        }
    }
}
