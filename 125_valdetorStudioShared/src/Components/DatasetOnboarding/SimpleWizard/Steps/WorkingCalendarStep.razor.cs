/*
 * Backs a Blazor wizard step that edits a seven-day working-hours schedule and a holiday list, and
 * stores them as one working-calendar operator block inside an enrichment notebook. On
 * initialization, Monday–Friday 9–17 defaults are filled in and then overwritten from any calendar
 * block already found, with the "Engine Controlled" notebook checked before the "Working Calendar"
 * one. UI handlers edit DaySchedules and Holidays and raise HasChanges. SaveAsync turns that state
 * into an OperatorSetWorkingCalendar and adds or replaces the block, while DisableFeature removes
 * it. Named templates live in browser localStorage and are read after the first render, and
 * holidays can also be appended from a CSV upload.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using valdetor.Engine.Enrichment;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Model.Calendar;
using valdetor.Shared.Services;
using valdetor.Studio.Shared.Resources;
using valdetor.Super.Components.Dialog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using DayOfWeek = System.DayOfWeek;

namespace valdetor.Studio.Shared.Components.DatasetOnboarding.SimpleWizard.Steps
{
    /// <summary>
    /// Simple Wizard Step: Working Calendar Configuration
    /// Defines working days, hours, and holidays for the dataset.
    /// </summary>
    public partial class WorkingCalendarStep : ComponentBase, IWizardStep
    {
        // ===== Parameters =====

        [CascadingParameter]
        public required ValdetorApplicationState ApplicationState { get; set; }

        /// <summary>
        /// Supplies the notebooks searched on load. SaveAsync also registers a new "Engine
        /// Controlled" notebook here when none exists.
        /// </summary>
        [Parameter]
        public required ValdetorEnrichment Enrichment { get; set; }

        [Parameter]
        public WizardStepInfo StepInfo { get; set; } = default!;

        /// <summary>
        /// Invoked after a successful save and after disabling. On disable it runs even when there
        /// was no block to remove.
        /// </summary>
        [Parameter]
        public EventCallback OnSaved { get; set; }

        // ===== Injected Services =====

        [Inject]
        public required MessageService MessageService { get; set; }

        [Inject]
        public required ILogger<WorkingCalendarStep> Logger { get; set; }

        [Inject]
        public required IJSRuntime JS { get; set; }

        [Inject]
        public required IStringLocalizer<SharedResources> L { get; set; }

        // ===== Configuration State =====

        private Dictionary<DayOfWeek, DayScheduleModel> DaySchedules { get; set; } = new();
        /// <summary>
        /// Holiday rows being edited. The list is replaced wholesale when a calendar block or
        /// template is loaded, and grows through AddHoliday and the CSV import.
        /// </summary>
        private List<HolidayModel> Holidays { get; set; } = new();

        // Preset selection
        private CalendarPreset SelectedPreset { get; set; } = CalendarPreset.Standard;

        // Dialog states
        private bool ShowSaveDialog { get; set; }
        /// <summary>
        /// Decides the route SaveAsync takes. When true, it looks up or creates the "Engine
        /// Controlled" notebook and appends a new block; when false, it writes into
        /// ExistingNotebook. It starts true, is cleared when a calendar notebook is found or a
        /// block is saved, and DisableFeature sets it back to true.
        /// </summary>
        private bool IsNew { get; set; } = true;

        // Template management
        private List<CalendarTemplate> SavedTemplates { get; set; } = new();
        /// <summary>
        /// Bound to the template picker. Loading and deleting match it against template names
        /// exactly, while saving replaces existing names case-insensitively.
        /// </summary>
        private string SelectedTemplateName { get; set; } = "";
        private string NewTemplateName { get; set; } = "";
        /// <summary>
        /// localStorage key that holds the whole template list as one JSON array. Every save or
        /// delete rewrites the full list under this key.
        /// </summary>
        private const string TemplateStorageKey = "valdetor_calendar_templates";

        /// <summary>
        /// Monday-first ordering used when filling or resetting schedules. System.DayOfWeek numbers
        /// Sunday as 0, so enumerating the enum itself would start on Sunday.
        /// </summary>
        private static readonly DayOfWeek[] DaysOfWeek = new[]
        {
            DayOfWeek.Monday, DayOfWeek.Tuesday, DayOfWeek.Wednesday,
            DayOfWeek.Thursday, DayOfWeek.Friday, DayOfWeek.Saturday, DayOfWeek.Sunday
        };

        // ===== IWizardStep Implementation =====

        public bool IsEnabled { get; set; }
        /// <summary>
        /// Set when a calendar is loaded or saved, and cleared by DisableFeature.
        /// </summary>
        public bool IsConfigured { get; private set; }
        public bool HasValidData => true; // Working Calendar is optional
        /// <summary>
        /// Raised by every edit handler and by a CSV import that adds rows. Only DisableFeature
        /// clears it; SaveAsync leaves it set.
        /// </summary>
        public bool HasChanges { get; private set; }

        // Existing configuration tracking
        private ValdetorEnrichmentNotebook? ExistingNotebook { get; set; }
        /// <summary>
        /// The block whose operator SaveAsync replaces. It is null when no calendar block exists
        /// yet, including a legacy notebook without one; in that case SaveAsync appends a block to
        /// ExistingNotebook.
        /// </summary>
        private EnrichmentBlock? ExistingBlock { get; set; }

        // Simple dialog flags
        private bool ShowDisableDialog { get; set; }

        /// <summary>
        /// Show disable confirmation dialog
        /// </summary>
        private void ShowDisableConfirmation()
        {
            ShowDisableDialog = true;
        }

        /// <summary>
        /// Execute disable operation: remove the Set Working Calendar block from the notebook
        /// </summary>
        private async Task DisableFeature()
        {
            // The flags are reset before the notebook is touched, so they stay cleared even if
            // removing or saving throws, and the finally block closes the dialog either way.
            try
            {
                // Update state
                IsEnabled = false;
                IsConfigured = false;
                HasChanges = false;

                // Remove the Set Working Calendar block from the notebook
                if (ExistingBlock != null && ExistingNotebook != null)
                {
                    // If Blocks is null nothing is removed, but the notebook is still saved.
                    ExistingNotebook.Blocks?.Remove(ExistingBlock);
                    ApplicationState.SaveDatasetNotebook(ExistingNotebook);

                    // ExistingNotebook is kept, but IsNew is set, so a later SaveAsync takes the
                    // IsNew route. That route looks up or creates the "Engine Controlled" notebook
                    // rather than reusing ExistingNotebook.
                    ExistingBlock = null;
                    IsNew = true;
                }

                await OnSaved.InvokeAsync();
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Error disabling Working Calendar feature");
            }
            finally
            {
                ShowDisableDialog = false;
                // InvokeAsync runs the re-render on the renderer's context, because this point is
                // reached after awaits.
                await InvokeAsync(StateHasChanged);
            }
        }

        // ===== Lifecycle =====

        protected override void OnInitialized()
        {
            // Fills all seven days first, so the preset checks and SaveAsync, which index
            // DaySchedules by day, never meet a missing key. A dataset without a calendar then
            // simply shows these defaults.
            InitializeDaySchedules();
            LoadExistingConfiguration();
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                // localStorage is reached through JS interop, which Blazor permits only once the
                // component has rendered. Templates are therefore read on the first render, and
                // the explicit StateHasChanged renders again to show them.
                await LoadTemplatesFromStorageAsync();
                StateHasChanged();
            }
        }

        private void InitializeDaySchedules()
        {
            // Default: Monday-Friday 9am-5pm
            foreach (var day in DaysOfWeek)
            {
                // Assigns by key, so calling this again resets every day. With these values
                // DeterminePreset yields Standard, which matches the initial SelectedPreset.
                DaySchedules[day] = new DayScheduleModel
                {
                    IsEnabled = day != DayOfWeek.Saturday && day != DayOfWeek.Sunday,
                    StartHour = 9,
                    EndHour = 17
                };
            }
        }

        private void LoadExistingConfiguration()
        {
            // Prefer "Engine Controlled" notebook
            var engineNotebook = Enrichment.FindNotebook("Engine Controlled");
            // Only a notebook holding an OperatorSetWorkingCalendar block counts. An "Engine
            // Controlled" notebook without one falls through to the "Working Calendar" lookup.
            if (engineNotebook != null)
            {
                var block = engineNotebook.Blocks?.FirstOrDefault(b => b.Operator is OperatorSetWorkingCalendar);
                if (block?.Operator is OperatorSetWorkingCalendar operatorSetWorkingCalendar)
                {
                    ExistingNotebook = engineNotebook;
                    ExistingBlock = block;
                    // With IsNew false and ExistingBlock set, SaveAsync replaces this block's
                    // operator in place.
                    IsNew = false;
                    IsEnabled = true;
                    IsConfigured = true;
                    LoadFromOperator(operatorSetWorkingCalendar);
                    Logger.LogDebug("Loaded Working Calendar from Engine Controlled notebook");
                    return;
                }
            }

            // Legacy: Check old "Working Calendar" notebook (will migrate on save)
            var notebook = Enrichment.FindNotebook("Working Calendar");
            // Finding a "Working Calendar" notebook marks the step as configured even when it
            // holds no calendar block. SaveAsync then writes into this notebook rather than the
            // "Engine Controlled" one.
            if (notebook != null)
            {
                ExistingNotebook = notebook;
                IsNew = false;  // Mark as existing so we don't create duplicate
                IsEnabled = true;
                IsConfigured = true;  // Legacy notebook means configured
                var legacyBlock = notebook.Blocks?.FirstOrDefault(b => b.Operator is OperatorSetWorkingCalendar);

                // Without a calendar block, the Monday–Friday 9–17 defaults stay in place and
                // ExistingBlock stays null.
                if (legacyBlock?.Operator is OperatorSetWorkingCalendar operatorLegacy)
                {
                    ExistingBlock = legacyBlock;
                    LoadFromOperator(operatorLegacy);
                }

                Logger.LogDebug("Loaded Working Calendar from legacy notebook (will migrate on save)");
            }
        }

        /// <summary>
        /// Copies the operator's flat per-day fields into fresh DayScheduleModel objects, replacing
        /// the defaults, and then re-derives the preset from the loaded hours.
        /// </summary>
        private void LoadFromOperator(OperatorSetWorkingCalendar op)
        {
            // Load day schedules from operator
            DaySchedules[DayOfWeek.Monday] = new DayScheduleModel
            {
                IsEnabled = op.MondayIsWorkingDay,
                StartHour = op.MondayStart,
                EndHour = op.MondayEnd
            };
            DaySchedules[DayOfWeek.Tuesday] = new DayScheduleModel
            {
                IsEnabled = op.TuesdayIsWorkingDay,
                StartHour = op.TuesdayStart,
                EndHour = op.TuesdayEnd
            };
            DaySchedules[DayOfWeek.Wednesday] = new DayScheduleModel
            {
                IsEnabled = op.WednesdayIsWorkingDay,
                StartHour = op.WednesdayStart,
                EndHour = op.WednesdayEnd
            };
            DaySchedules[DayOfWeek.Thursday] = new DayScheduleModel
            {
                IsEnabled = op.ThursdayIsWorkingDay,
                StartHour = op.ThursdayStart,
                EndHour = op.ThursdayEnd
            };
            DaySchedules[DayOfWeek.Friday] = new DayScheduleModel
            {
                IsEnabled = op.FridayIsWorkingDay,
                StartHour = op.FridayStart,
                EndHour = op.FridayEnd
            };
            DaySchedules[DayOfWeek.Saturday] = new DayScheduleModel
            {
                IsEnabled = op.SaturdayIsWorkingDay,
                StartHour = op.SaturdayStart,
                EndHour = op.SaturdayEnd
            };
            DaySchedules[DayOfWeek.Sunday] = new DayScheduleModel
            {
                IsEnabled = op.SundayIsWorkingDay,
                StartHour = op.SundayStart,
                EndHour = op.SundayEnd
            };

            // Load holidays
            if (op.Holidays != null)
            {
                // When the operator has no holiday list, the current Holidays are kept; on initial
                // load that is the empty list.
                Holidays = op.Holidays.Select(h => new HolidayModel
                {
                    Date = h.Date,
                    Name = h.Name,
                    IsRecurring = h.IsRecurring
                }).ToList();
            }

            // Determine preset
            SelectedPreset = DeterminePreset();
        }

        /// <summary>
        /// Checks the three fixed presets in turn and falls back to Custom. A single deviating day,
        /// such as Friday ending at 16 instead of 17, makes the whole schedule Custom.
        /// </summary>
        private CalendarPreset DeterminePreset()
        {
            // Check if it matches standard business hours
            if (IsStandardSchedule()) return CalendarPreset.Standard;
            if (IsExtendedSchedule()) return CalendarPreset.Extended;
            if (Is24x7Schedule()) return CalendarPreset.TwentyFourSeven;
            return CalendarPreset.Custom;
        }

        /// <summary>
        /// Matches only when Monday to Friday are enabled at exactly 9 to 17 and both weekend days
        /// are off. The hours stored on the disabled weekend days are not compared.
        /// </summary>
        private bool IsStandardSchedule()
        {
            return DaySchedules[DayOfWeek.Monday].IsEnabled && DaySchedules[DayOfWeek.Monday].StartHour == 9 && DaySchedules[DayOfWeek.Monday].EndHour == 17 &&
                   DaySchedules[DayOfWeek.Tuesday].IsEnabled && DaySchedules[DayOfWeek.Tuesday].StartHour == 9 && DaySchedules[DayOfWeek.Tuesday].EndHour == 17 &&
                   DaySchedules[DayOfWeek.Wednesday].IsEnabled && DaySchedules[DayOfWeek.Wednesday].StartHour == 9 && DaySchedules[DayOfWeek.Wednesday].EndHour == 17 &&
                   DaySchedules[DayOfWeek.Thursday].IsEnabled && DaySchedules[DayOfWeek.Thursday].StartHour == 9 && DaySchedules[DayOfWeek.Thursday].EndHour == 17 &&
                   DaySchedules[DayOfWeek.Friday].IsEnabled && DaySchedules[DayOfWeek.Friday].StartHour == 9 && DaySchedules[DayOfWeek.Friday].EndHour == 17 &&
                   !DaySchedules[DayOfWeek.Saturday].IsEnabled && !DaySchedules[DayOfWeek.Sunday].IsEnabled;
        }

        /// <summary>
        /// Same shape as IsStandardSchedule but with 8 to 18, which gives 10 hours a day and 50
        /// over the five days.
        /// </summary>
        private bool IsExtendedSchedule()
        {
            return DaySchedules[DayOfWeek.Monday].IsEnabled && DaySchedules[DayOfWeek.Monday].StartHour == 8 && DaySchedules[DayOfWeek.Monday].EndHour == 18 &&
                   DaySchedules[DayOfWeek.Tuesday].IsEnabled && DaySchedules[DayOfWeek.Tuesday].StartHour == 8 && DaySchedules[DayOfWeek.Tuesday].EndHour == 18 &&
                   DaySchedules[DayOfWeek.Wednesday].IsEnabled && DaySchedules[DayOfWeek.Wednesday].StartHour == 8 && DaySchedules[DayOfWeek.Wednesday].EndHour == 18 &&
                   DaySchedules[DayOfWeek.Thursday].IsEnabled && DaySchedules[DayOfWeek.Thursday].StartHour == 8 && DaySchedules[DayOfWeek.Thursday].EndHour == 18 &&
                   DaySchedules[DayOfWeek.Friday].IsEnabled && DaySchedules[DayOfWeek.Friday].StartHour == 8 && DaySchedules[DayOfWeek.Friday].EndHour == 18 &&
                   !DaySchedules[DayOfWeek.Saturday].IsEnabled && !DaySchedules[DayOfWeek.Sunday].IsEnabled;
        }

        private bool Is24x7Schedule()
        {
            // Covers every dictionary entry, which is seven days once InitializeDaySchedules has
            // run. Each day must be enabled from 0 to 24, for 168 hours in total.
            return DaySchedules.All(ds => ds.Value.IsEnabled && ds.Value.StartHour == 0 && ds.Value.EndHour == 24);
        }

        // ===== Preset Selection =====

        private void SelectPreset(CalendarPreset preset)
        {
            // Picking a preset counts as a change, even when the same preset is picked again.
            SelectedPreset = preset;
            HasChanges = true;

            switch (preset)
            {
                case CalendarPreset.Standard:
                    ApplyStandardSchedule();
                    break;
                case CalendarPreset.Extended:
                    ApplyExtendedSchedule();
                    break;
                case CalendarPreset.TwentyFourSeven:
                    Apply24x7Schedule();
                    break;
                // DaySchedules are left as they are. For example, switching to Custom after
                // Extended keeps the 8 to 18 hours available for further edits.
                case CalendarPreset.Custom:
                    // Keep current settings for custom
                    break;
            }

            StateHasChanged();
        }

        /// <summary>
        /// Replaces each day's model with a new object. Weekend days are disabled but still get 9
        /// to 17 hours, which IsStandardSchedule does not look at.
        /// </summary>
        private void ApplyStandardSchedule()
        {
            foreach (var day in DaysOfWeek)
            {
                var isWeekday = day != DayOfWeek.Saturday && day != DayOfWeek.Sunday;
                DaySchedules[day] = new DayScheduleModel
                {
                    IsEnabled = isWeekday,
                    StartHour = 9,
                    EndHour = 17
                };
            }
        }

        private void ApplyExtendedSchedule()
        {
            foreach (var day in DaysOfWeek)
            {
                var isWeekday = day != DayOfWeek.Saturday && day != DayOfWeek.Sunday;
                DaySchedules[day] = new DayScheduleModel
                {
                    IsEnabled = isWeekday,
                    StartHour = 8,
                    EndHour = 18
                };
            }
        }

        /// <summary>
        /// Enables all seven days for hours 0 to 24. The 24 is the end-of-day bound, which
        /// FormatHour shows as midnight.
        /// </summary>
        private void Apply24x7Schedule()
        {
            foreach (var day in DaysOfWeek)
            {
                DaySchedules[day] = new DayScheduleModel
                {
                    IsEnabled = true,
                    StartHour = 0,
                    EndHour = 24
                };
            }
        }

        // ===== Day Schedule Management =====

        private bool IsDayEnabled(DayOfWeek day)
        {
            // ContainsKey guards against a day absent from the dictionary, so the result is false
            // instead of an exception.
            return DaySchedules.ContainsKey(day) && DaySchedules[day].IsEnabled;
        }

        private void ToggleDay(DayOfWeek day, bool enabled)
        {
            // Unknown days are ignored without marking a change. A known day's model is edited in
            // place, and the preset switches to Custom even if the result happens to match a
            // preset.
            if (DaySchedules.ContainsKey(day))
            {
                DaySchedules[day].IsEnabled = enabled;
                HasChanges = true;
                SelectedPreset = CalendarPreset.Custom;
            }
        }

        private DayScheduleModel GetDaySchedule(DayOfWeek day)
        {
            // A missing day yields a new disabled model with hours 0 to 0 instead of throwing.
            // That object is not added to DaySchedules.
            return DaySchedules.TryGetValue(day, out var schedule) ? schedule : new DayScheduleModel();
        }

        private int GetHoursPerDay(DayOfWeek day)
        {
            var schedule = GetDaySchedule(day);
            // Disabled days count as zero hours, and an enabled 8 to 18 day gives 18 − 8 = 10.
            return schedule.IsEnabled ? schedule.EndHour - schedule.StartHour : 0;
        }

        private int TotalWorkingHoursPerWeek
        {
            get
            {
                // Sums the same per-day rule over all entries. The Standard preset gives 5 × 8 =
                // 40, Extended gives 5 × 10 = 50, and 24/7 gives 7 × 24 = 168.
                return DaySchedules.Values.Sum(s => s.IsEnabled ? s.EndHour - s.StartHour : 0);
            }
        }

        /// <summary>
        /// Converts a whole hour in the range 0 to 24 to 12-hour text. Both 0 and 24 read "12:00
        /// AM" and 12 reads "12:00 PM"; 9 gives "9:00 AM", and 17 gives 17 − 12, shown as "5:00
        /// PM".
        /// </summary>
        private string FormatHour(int hour)
        {
            if (hour == 0) return "12:00 AM";
            if (hour == 12) return "12:00 PM";
            if (hour == 24) return "12:00 AM";
            if (hour < 12) return $"{hour}:00 AM";
            return $"{hour - 12}:00 PM";
        }

        // ===== Holiday Management =====

        private void AddHoliday()
        {
            // New rows start as a non-recurring placeholder dated one month after today, ready for
            // the user to edit. Unlike the CSV import, no duplicate-date check is made here.
            Holidays.Add(new HolidayModel
            {
                Date = DateTime.Today.AddMonths(1),
                Name = "New Holiday",
                IsRecurring = false
            });
            HasChanges = true;
        }

        private void RemoveHoliday(HolidayModel holiday)
        {
            // HolidayModel does not override equality, so removal is by reference and the exact
            // row object from the list must be passed.
            Holidays.Remove(holiday);
            HasChanges = true;
        }

        private void UpdateHolidayDate(HolidayModel holiday, ChangeEventArgs e)
        {
            // Parsing follows the current culture. Input that does not parse, such as an empty
            // field, leaves both the date and HasChanges untouched.
            if (DateTime.TryParse(e.Value?.ToString(), out var date))
            {
                holiday.Date = date;
                HasChanges = true;
            }
        }

        // ===== Template Management (localStorage) =====

        private async Task LoadTemplatesFromStorageAsync()
        {
            try
            {
                // getItem returns null when the key was never written, which leaves SavedTemplates
                // empty.
                var json = await JS.InvokeAsync<string?>("localStorage.getItem", TemplateStorageKey);
                if (!string.IsNullOrEmpty(json))
                {
                    // A stored JSON null deserializes to null and becomes an empty list. Malformed
                    // JSON throws and is handled below by resetting the list.
                    SavedTemplates = JsonSerializer.Deserialize<List<CalendarTemplate>>(json) ?? new List<CalendarTemplate>();
                }
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex, "Failed to load calendar templates from storage");
                SavedTemplates = new List<CalendarTemplate>();
            }
        }

        private async Task SaveTemplateToStorageAsync()
        {
            // Blank or whitespace-only names are rejected before any template is built.
            if (string.IsNullOrWhiteSpace(NewTemplateName))
            {
                MessageService.ShowWarning("Please enter a template name.");
                return;
            }

            // The template copies the values into its own model objects, so later edits to
            // DaySchedules or Holidays do not change a template once it is stored.
            var template = new CalendarTemplate
            {
                Name = NewTemplateName.Trim(),
                DaySchedules = DaySchedules.ToDictionary(kv => kv.Key, kv => new DayScheduleTemplateModel
                {
                    IsEnabled = kv.Value.IsEnabled,
                    StartHour = kv.Value.StartHour,
                    EndHour = kv.Value.EndHour
                }),
                Holidays = Holidays.Select(h => new HolidayTemplateModel
                {
                    Date = h.Date,
                    Name = h.Name,
                    IsRecurring = h.IsRecurring
                }).ToList()
            };

            // Remove existing template with same name
            SavedTemplates.RemoveAll(t => t.Name.Equals(template.Name, StringComparison.OrdinalIgnoreCase));
            // An existing entry with the same trimmed name, compared case-insensitively, is
            // replaced; saving "Retail" removes an earlier "retail". The new entry goes to the end
            // of the list. The in-memory list changes before the write, so it holds the new entry
            // even if storage fails.
            SavedTemplates.Add(template);

            try
            {
                // The full list is serialized and written back, overwriting the previous value
                // under the key.
                var json = JsonSerializer.Serialize(SavedTemplates);
                await JS.InvokeVoidAsync("localStorage.setItem", TemplateStorageKey, json);
                MessageService.ShowSuccess($"Template '{template.Name}' saved.");
                // The dialog closes and the name field clears only after the write succeeds. On
                // failure the dialog stays open with the typed name.
                ShowSaveDialog = false;
                NewTemplateName = "";
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Failed to save calendar template");
                MessageService.ShowError("Failed to save template.");
            }
        }

        /// <summary>
        /// Load the selected template into current configuration
        /// </summary>
        private void LoadSelectedTemplate()
        {
            if (string.IsNullOrEmpty(SelectedTemplateName))
            {
                MessageService.ShowWarning("Please select a template to load.");
                return;
            }

            // The lookup uses an exact, case-sensitive name match.
            var template = SavedTemplates.FirstOrDefault(t => t.Name == SelectedTemplateName);
            if (template == null)
            {
                MessageService.ShowWarning("Template not found.");
                return;
            }

            // Apply template day schedules
            foreach (var daySchedule in template.DaySchedules)
            {
                // Only days already in DaySchedules are updated, in place on the existing model
                // objects. Days missing from the template keep their current settings.
                if (DaySchedules.ContainsKey(daySchedule.Key))
                {
                    DaySchedules[daySchedule.Key].IsEnabled = daySchedule.Value.IsEnabled;
                    DaySchedules[daySchedule.Key].StartHour = daySchedule.Value.StartHour;
                    DaySchedules[daySchedule.Key].EndHour = daySchedule.Value.EndHour;
                }
            }

            // Load holidays
            Holidays = template.Holidays.Select(h => new HolidayModel
            {
                Date = h.Date,
                Name = h.Name,
                IsRecurring = h.IsRecurring
            }).ToList();

            // Update preset to Custom since it may not match a preset
            SelectedPreset = CalendarPreset.Custom;
            // Loading always raises HasChanges, and the holiday list above replaced the current
            // one entirely rather than merging with it.
            HasChanges = true;
            MessageService.ShowSuccess($"Template '{template.Name}' loaded.");
        }

        /// <summary>
        /// Delete the selected template from storage
        /// </summary>
        private async Task DeleteSelectedTemplateAsync()
        {
            if (string.IsNullOrEmpty(SelectedTemplateName))
            {
                MessageService.ShowWarning("Please select a template to delete.");
                return;
            }

            // RemoveAll matches names exactly. When nothing matches, storage is not rewritten and
            // no message is shown.
            var removed = SavedTemplates.RemoveAll(t => t.Name == SelectedTemplateName);
            if (removed > 0)
            {
                try
                {
                    var json = JsonSerializer.Serialize(SavedTemplates);
                    await JS.InvokeVoidAsync("localStorage.setItem", TemplateStorageKey, json);
                    MessageService.ShowSuccess($"Template '{SelectedTemplateName}' deleted.");
                    // The selection is cleared only after the write succeeds.
                    SelectedTemplateName = "";
                }
                catch (Exception ex)
                {
                    Logger.LogError(ex, "Failed to delete calendar template");
                    MessageService.ShowError("Failed to delete template.");
                }
            }
        }

        private void ShowSaveTemplateDialog()
        {
            // The name field is cleared each time the dialog opens, so an earlier entry does not
            // carry over.
            NewTemplateName = "";
            ShowSaveDialog = true;
        }

        private void CancelSaveDialog()
        {
            ShowSaveDialog = false;
            NewTemplateName = "";
        }

        // ===== CSV Import =====

        private async Task HandleHolidayCsvUploadAsync(InputFileChangeEventArgs e)
        {
            var file = e.File;
            // With no file selected there is nothing to import.
            if (file == null) return;

            // Limit file size to 1MB
            if (file.Size > 1024 * 1024)
            {
                MessageService.ShowError("CSV file too large. Maximum size is 1MB.");
                return;
            }

            try
            {
                // The same 1 MB (1,048,576-byte) limit is passed to OpenReadStream, which throws
                // if the stream is larger. That exception is caught below and reported to the
                // user.
                using var stream = file.OpenReadStream(maxAllowedSize: 1024 * 1024);
                using var reader = new StreamReader(stream);
                var content = await reader.ReadToEndAsync();

                // Splitting on both '\n' and '\r' with empty entries removed handles CRLF and LF
                // line endings and drops blank lines. For example, "a\r\nb" yields "a" and "b".
                var lines = content.Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
                // Whitespace-only content still produces lines. The loop skips them, so the result
                // is the no-valid-holidays warning instead of this one.
                if (lines.Length == 0)
                {
                    MessageService.ShowWarning("CSV file is empty.");
                    return;
                }

                // Parse CSV: Expected format: Date, Name, [IsRecurring (true/false)]
                // Date can be parsed by DateTime.TryParse
                var holidaysAdded = 0;
                var duplicatesSkipped = 0;
                var startIndex = 0;

                // Skip header row if it contains "Date"
                if (lines[0].Contains("Date", StringComparison.OrdinalIgnoreCase))
                {
                    // The first line is treated as a header whenever it contains "date" in any
                    // letter case, regardless of the other columns.
                    startIndex = 1;
                }

                // Each row is read as Date,Name[,Recurring]. Rows with fewer than two fields or an
                // unparsable date are skipped silently and are not counted.
                for (var i = startIndex; i < lines.Length; i++)
                {
                    var line = lines[i].Trim();
                    if (string.IsNullOrEmpty(line)) continue;

                    // Split by comma
                    var parts = line.Split(',');
                    // Fields are split on every comma with no quote handling. A name containing a
                    // comma is therefore cut at that comma, and the rest of the name lands in the
                    // third field.
                    if (parts.Length < 2) continue;

                    // Parse date
                    if (!DateTime.TryParse(parts[0].Trim().Trim('"'), out var date)) continue;

                    // Get name
                    var name = parts[1].Trim().Trim('"');

                    // Check if recurring (third column, true/false)
                    var isRecurring = false;
                    if (parts.Length > 2)
                    {
                        var recurringStr = parts[2].Trim().Trim('"');
                        // bool.TryParse accepts "true" or "false" in any letter case. Anything
                        // else, such as "yes", or a missing third field means the holiday is not
                        // recurring.
                        isRecurring = bool.TryParse(recurringStr, out var result) && result;
                    }

                    // Skip duplicates (same date)
                    if (Holidays.Any(h => h.Date.Date == date.Date))
                    {
                        // Duplicates are found by calendar day, ignoring the time of day. Rows
                        // added earlier from the same file are checked too, so the first
                        // occurrence of a date wins.
                        duplicatesSkipped++;
                        continue;
                    }

                    // A blank name becomes "Holiday".
                    Holidays.Add(new HolidayModel
                    {
                        Date = date,
                        Name = string.IsNullOrWhiteSpace(name) ? "Holiday" : name,
                        IsRecurring = isRecurring
                    });
                    holidaysAdded++;
                }

                // HasChanges is raised only when at least one row was added. A file made up only
                // of duplicates gets the generic warning, which does not mention the skipped
                // count.
                if (holidaysAdded > 0)
                {
                    HasChanges = true;
                    var message = $"Imported {holidaysAdded} holiday(s) from CSV.";
                    if (duplicatesSkipped > 0)
                    {
                        message += $" ({duplicatesSkipped} duplicate(s) skipped)";
                    }
                    MessageService.ShowSuccess(message);
                }
                else
                {
                    MessageService.ShowWarning("No valid holidays found in CSV file. Expected format: Date,Name,Recurring");
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Error parsing holiday CSV");
                MessageService.ShowError($"Error reading CSV: {ex.Message}");
            }
        }

        // ===== Save Logic =====

        public async Task<bool> SaveAsync()
        {
            // Builds a complete OperatorSetWorkingCalendar from the current state, then places it
            // in a notebook by one of three routes. It persists the notebook and notifies the
            // parent; any failure is reported and returns false instead of throwing.
            try
            {
                // Build the calendar operator
                var calendarOp = new OperatorSetWorkingCalendar
                {
                    CalendarName = SelectedPreset switch
                    {
                        CalendarPreset.Standard => "Standard Business Hours",
                        CalendarPreset.Extended => "Extended Business Hours",
                        CalendarPreset.TwentyFourSeven => "24/7 Operations",
                        _ => "Custom Calendar"
                    },
                    MondayIsWorkingDay = DaySchedules[DayOfWeek.Monday].IsEnabled,
                    MondayStart = DaySchedules[DayOfWeek.Monday].StartHour,
                    MondayEnd = DaySchedules[DayOfWeek.Monday].EndHour,
                    TuesdayIsWorkingDay = DaySchedules[DayOfWeek.Tuesday].IsEnabled,
                    TuesdayStart = DaySchedules[DayOfWeek.Tuesday].StartHour,
                    TuesdayEnd = DaySchedules[DayOfWeek.Tuesday].EndHour,
                    WednesdayIsWorkingDay = DaySchedules[DayOfWeek.Wednesday].IsEnabled,
                    WednesdayStart = DaySchedules[DayOfWeek.Wednesday].StartHour,
                    WednesdayEnd = DaySchedules[DayOfWeek.Wednesday].EndHour,
                    ThursdayIsWorkingDay = DaySchedules[DayOfWeek.Thursday].IsEnabled,
                    ThursdayStart = DaySchedules[DayOfWeek.Thursday].StartHour,
                    ThursdayEnd = DaySchedules[DayOfWeek.Thursday].EndHour,
                    FridayIsWorkingDay = DaySchedules[DayOfWeek.Friday].IsEnabled,
                    FridayStart = DaySchedules[DayOfWeek.Friday].StartHour,
                    FridayEnd = DaySchedules[DayOfWeek.Friday].EndHour,
                    SaturdayIsWorkingDay = DaySchedules[DayOfWeek.Saturday].IsEnabled,
                    SaturdayStart = DaySchedules[DayOfWeek.Saturday].StartHour,
                    SaturdayEnd = DaySchedules[DayOfWeek.Saturday].EndHour,
                    SundayIsWorkingDay = DaySchedules[DayOfWeek.Sunday].IsEnabled,
                    SundayStart = DaySchedules[DayOfWeek.Sunday].StartHour,
                    SundayEnd = DaySchedules[DayOfWeek.Sunday].EndHour,
                    Holidays = Holidays.Select(h => new NonWorkingDay(h.Date, h.Name, h.IsRecurring)).ToList(),
                    IsEnabled = true
                };

                // The operator above takes its name from SelectedPreset as last set, for example
                // "Custom Calendar" after ToggleDay or a template load. All seven days are copied
                // whether enabled or not, and each holiday becomes a NonWorkingDay.
                ValdetorEnrichmentNotebook notebook;

                if (IsNew)
                {
                    // Get or create "Engine Controlled" notebook
                    notebook = Enrichment.FindNotebook("Engine Controlled");
                    // A notebook is created only when none with this name exists, so repeated
                    // saves after a disable reuse the same notebook.
                    if (notebook == null)
                    {
                        // The new notebook is registered with Enrichment before the block is
                        // added, and it is persisted below by SaveDatasetNotebook.
                        notebook = new ValdetorEnrichmentNotebook
                        {
                            EnrichmentNotebookId = Guid.NewGuid(),
                            Name = "Engine Controlled",
                            NotebookType = 1,
                            NotebookOrder = 50,
                            Enrichment = Enrichment,
                            EngineGenerated = false,
                            DateCreated = DateTime.Now
                        };
                        Enrichment.AddNotebook(notebook);
                    }

                    // Add calendar operator as a block
                    var block = new EnrichmentBlock(calendarOp)
                    {
                        Title = "Set Working Calendar",
                        DateCreated = DateTime.UtcNow
                    };
                    notebook.AddLast(block);

                    // Remembering the notebook and block and clearing IsNew makes the next save
                    // replace this block's operator instead of appending another block.
                    ExistingNotebook = notebook;
                    ExistingBlock = block;
                    IsNew = false;
                }
                else
                {
                    // Use existing notebook and block
                    if (ExistingNotebook == null)
                    {
                        // When IsNew is false there must be a notebook to write into. Without one,
                        // the save stops and returns false before anything is changed.
                        Logger.LogError("Cannot update Working Calendar: ExistingNotebook is null");
                        MessageService.ShowError("Cannot save: Existing configuration not found");
                        return false;
                    }

                    notebook = ExistingNotebook;

                    // A block found on load is updated by swapping its operator. The block object
                    // and its position in the notebook stay the same.
                    if (ExistingBlock != null)
                    {
                        // Update existing block's operator
                        ExistingBlock.Operator = calendarOp;
                    }
                    else
                    {
                        // Add new block to existing notebook
                        var block = new EnrichmentBlock(calendarOp)
                        {
                            Title = "Set Working Calendar",
                            DateCreated = DateTime.UtcNow
                        };
                        // This route covers a "Working Calendar" notebook that was loaded without
                        // a calendar block.
                        notebook.AddLast(block);
                        ExistingBlock = block;
                    }
                }

                // All three routes persist here, and IsConfigured is set only if
                // SaveDatasetNotebook returns without throwing.
                ApplicationState.SaveDatasetNotebook(notebook);
                IsConfigured = true;

                // The parent callback runs before the success log. An exception thrown from it is
                // caught below, reported as a save error, and makes the method return false.
                await OnSaved.InvokeAsync();
                Logger.LogInformation("Working Calendar saved successfully");
                return true;
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Error saving Working Calendar");
                MessageService.ShowError($"Error saving: {ex.Message}");
                return false;
            }
        }

        // ===== Preset Enum =====

        public enum CalendarPreset
        {
            Standard,     // Mon-Fri 9-5
            Extended,     // Mon-Fri 8-6
            TwentyFourSeven,  // 24/7
            Custom        // Custom schedule
        }

        // ===== Model Classes =====

        private class DayScheduleModel
        {
            /// <summary>
            /// Hours are whole numbers from 0 to 24: StartHour is the first working hour and
            /// EndHour the end bound. The model is mutable, and ToggleDay and template loading edit
            /// it in place.
            /// </summary>
            public bool IsEnabled { get; set; }
            public int StartHour { get; set; }
            public int EndHour { get; set; }
        }

        private class HolidayModel
        {
            /// <summary>
            /// The CSV duplicate check compares only the date part of Date. IsRecurring is passed
            /// through to NonWorkingDay on save.
            /// </summary>
            public DateTime Date { get; set; }
            public string Name { get; set; } = "";
            public bool IsRecurring { get; set; }
        }

        /// <summary>
        /// The stored shape of one saved template. It uses its own nested model types rather than
        /// the editable ones, and the whole list round-trips through System.Text.Json with default
        /// options.
        /// </summary>
        private class CalendarTemplate
        {
            public string Name { get; set; } = "";
            /// <summary>
            /// Keyed by day. LoadSelectedTemplate applies only the keys that are also present in
            /// DaySchedules.
            /// </summary>
            public Dictionary<DayOfWeek, DayScheduleTemplateModel> DaySchedules { get; set; } = new();
            public List<HolidayTemplateModel> Holidays { get; set; } = new();
        }

        /// <summary>
        /// Holds the three schedule values copied from a DayScheduleModel when a template is saved.
        /// </summary>
        private class DayScheduleTemplateModel
        {
            public bool IsEnabled { get; set; }
            public int StartHour { get; set; }
            public int EndHour { get; set; }
        }

        private class HolidayTemplateModel
        {
            public DateTime Date { get; set; }
            public string Name { get; set; } = "";
            public bool IsRecurring { get; set; }
        }
    }
}
