/*
 * Converts automated actions between their API DTOs and their database rows in both directions,
 * through a set of overloads all named Map that the compiler picks by argument type. Whole-action
 * mappings call the per-item overloads for entities, steps and triggers, and each collection
 * overload calls its single-item overload in turn. Triggers going to the database are built by
 * ActionTriggerGenerator rather than copied field by field, so their frequency and settings are
 * checked and rewritten there. Reading rows back converts stored UTC times into the caller's named
 * time zone, while updating edits an existing row in place and replaces its child collections.
 */
using valdetor.AutomatedActions.Models;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.Scheduler.Helpers;
using valdetor.Studio.Types;
using valdetor.SuperLogging;
using System;
using System.Collections.Generic;
using System.Linq;

namespace valdetor.AutomatedActions.Helpers
{
    internal static class ActionMapper
    {
        /// <summary>
        /// Builds a new row for a create request, and the action id is always freshly generated.
        /// Each child row keeps a supplied id. Run status, run times and audit fields are left
        /// unset here.
        /// </summary>
        public static TblAction Map(AddActionDto actionDto)
        {
            var tbl_action = new TblAction()
            {
                ActionId = Guid.NewGuid(),
                ProjectId = actionDto.ProjectId,
                ActionName = actionDto.ActionName,
                Description = actionDto.Description,
                Disabled = actionDto.Disabled,
                MaxRunTime = actionDto.MaxRunTime,
                OnErrorActionId = actionDto.OnErrorActionId,
                ParameterJson = actionDto.ParameterJson,
                OutputJson = actionDto.OutputJson,
            };

            // A null child list is skipped, so a create request may omit entities, steps or
            // triggers and still produce an action with no rows of that kind.
            if (actionDto.ActionEntities != null)
            {
                foreach (var actionEntity in actionDto.ActionEntities)
                {
                    var tbl_actionEntity = ActionMapper.Map(actionEntity);
                    tbl_action.TblActionEntities.Add(tbl_actionEntity);
                }
            }

            if (actionDto.ActionSteps != null)
            {
                foreach (var actionStep in actionDto.ActionSteps)
                {
                    var tbl_actionStep = ActionMapper.Map(actionStep);
                    tbl_action.TblActionSteps.Add(tbl_actionStep);
                }
            }

            if (actionDto.ActionTriggers != null)
            {
                foreach (var actionTrigger in actionDto.ActionTriggers)
                {
                    // A trigger that fails to map is logged and the error is rethrown, so no action
                    // is returned with fewer triggers than the DTO had.
                    try
                    {
                        var tbl_actionTrigger = ActionMapper.Map(actionTrigger);
                        tbl_action.TblActionTriggers.Add(tbl_actionTrigger);
                    }
                    catch (Exception error)
                    {
                        Log.Error(error, $"Couldn't map an action trigger DTO to tbl_trigger from '{actionTrigger}'");
                        throw;
                    }
                }
            }

            return tbl_action;
        }

        /// <summary>
        /// An empty id counts as new: Guid.Empty gets a fresh Guid and any other value is kept, so
        /// a child sent back unchanged on update keeps its id.
        /// </summary>
        public static TblActionEntity Map(ActionEntityDto actionEntityDto)
        {
            return new TblActionEntity()
            {
                ActionEntityId = actionEntityDto.ActionEntityId == Guid.Empty ? Guid.NewGuid() : actionEntityDto.ActionEntityId,
                EntityId = actionEntityDto.EntityId,
                EntityType = actionEntityDto.EntityType,
            };
        }

        public static TblActionStep Map(ActionStepDto actionStepDto)
        {
            return new TblActionStep()
            {
                ActionStepId = actionStepDto.ActionStepId == Guid.Empty ? Guid.NewGuid() : actionStepDto.ActionStepId,
                ActionStepNumber = actionStepDto.ActionStepNumber,
                Description = actionStepDto.Description,
                ActionStepType = actionStepDto.ActionStepType,
                ActionStepSettings = actionStepDto.ActionStepSettings,
            };
        }

        /// <summary>
        /// Delegates to ActionTriggerGenerator.Generate, which throws InvalidOperationException
        /// when the frequency is blank or the type and settings cannot produce a scheduler. The
        /// create path logs and rethrows that exception, and the update path lets it propagate.
        /// </summary>
        public static TblActionTrigger Map(ActionTriggerDto actionTriggerDto)
        {
            return ActionTriggerGenerator.Generate(actionTriggerDto);
        }
        /// <summary>
        /// Keeps input order, and an empty sequence gives an empty array. Every action is converted
        /// with the same time zone name.
        /// </summary>
        public static GetActionDto[] Map(IEnumerable<TblAction> actions, string timezoneName)
        {
            var mapped = new List<GetActionDto>();
            foreach (var action in actions)
            {
                var actionDto = Map(action, timezoneName);
                mapped.Add(actionDto);
            }

            return mapped.ToArray();
        }

        /// <summary>
        /// Copies the scalar fields and maps the three child collections through the collection
        /// overloads. Each stored time is converted from UTC to the zone named by timezoneName, and
        /// a nullable time that has no value stays null instead of being converted.
        /// </summary>
        public static GetActionDto Map(TblAction action, string timezoneName)
        {
            var actionDto = new GetActionDto()
            {
                ActionId = action.ActionId,
                ProjectId = action.ProjectId,
                ActionName = action.ActionName,
                Description = action.Description,
                Disabled = action.Disabled,
                MaxRunTime = action.MaxRunTime,
                OnErrorActionId = action.OnErrorActionId,

                ParameterJson = action.ParameterJson,
                OutputJson = action.OutputJson,

                ActionEntities = Map(action.TblActionEntities),
                ActionSteps = Map(action.TblActionSteps),
                ActionTriggers = Map(action.TblActionTriggers),

                LastRunTime = action.LastRunTime.HasValue ? TimeZoneHelper.ConvertFromUtcToLocalTime(action.LastRunTime.Value, timezoneName) : null,
                LastRunResult = action.LastRunResult,
                NextRunTime = action.NextRunTime.HasValue ? TimeZoneHelper.ConvertFromUtcToLocalTime(action.NextRunTime.Value, timezoneName) : null,
                DateModified = action.DateModified.HasValue ? TimeZoneHelper.ConvertFromUtcToLocalTime(action.DateModified.Value, timezoneName) : null,
                ActionStatus = action.ActionStatus,

                CreatedBy = action.CreatedBy,
                ModifiedBy = action.ModifiedBy,

                CreatedByNavigation = action.CreatedByNavigation,
                ModifiedByNavigation = action.ModifiedByNavigation,
            };

            // DateCreated is converted without a null check, unlike the three nullable times
            // above.
            actionDto.DateCreated = TimeZoneHelper.ConvertFromUtcToLocalTime(action.DateCreated, timezoneName);

            return actionDto;
        }

        public static ActionEntityDto[] Map(IEnumerable<TblActionEntity> actionEntities)
        {
            var mapped = new List<ActionEntityDto>();
            foreach (var actionEntity in actionEntities)
            {
                var actionEntityDto = Map(actionEntity);
                mapped.Add(actionEntityDto);
            }

            return mapped.ToArray();
        }

        public static ActionEntityDto Map(TblActionEntity actionEntity)
        {
            return new ActionEntityDto()
            {
                ActionEntityId = actionEntity.ActionEntityId,
                EntityId = actionEntity.EntityId,
                EntityType = actionEntity.EntityType,
            };
        }

        public static ActionStepDto[] Map(IEnumerable<TblActionStep> actionSteps)
        {
            var mapped = new List<ActionStepDto>();
            foreach (var actionStep in actionSteps)
            {
                var actionStepDto = Map(actionStep);
                mapped.Add(actionStepDto);
            }

            return mapped.ToArray();
        }

        public static ActionStepDto Map(TblActionStep actionStep)
        {
            return new ActionStepDto()
            {
                ActionStepId = actionStep.ActionStepId,
                ActionStepNumber = actionStep.ActionStepNumber,
                Description = actionStep.Description,
                ActionStepType = actionStep.ActionStepType,
                ActionStepSettings = actionStep.ActionStepSettings,
            };
        }

        public static ActionTriggerDto[] Map(IEnumerable<TblActionTrigger> actionTriggers)
        {
            var mapped = new List<ActionTriggerDto>();
            foreach (var actionTrigger in actionTriggers)
            {
                var actionTriggerDto = Map(actionTrigger);
                mapped.Add(actionTriggerDto);
            }

            return [.. mapped];
        }

        /// <summary>
        /// StartDate is stored as a date only and comes back as midnight of that day, so a trigger
        /// saved with a 14:30 start reads back at 00:00. The trigger type, which Generate stores as
        /// the enum's name, is turned back into ActionTriggerType with GetEnumValue.
        /// </summary>
        public static ActionTriggerDto Map(TblActionTrigger actionTrigger)
        {
            return new ActionTriggerDto()
            {
                ActionTriggerId = actionTrigger.ActionTriggerId,
                ActionTriggerType = actionTrigger.ActionTriggerType.GetEnumValue<ActionTriggerType>(),
                StartDate = actionTrigger.StartDate.ToDateTime(TimeOnly.MinValue),
                Settings = actionTrigger.Settings,
                Frequency = actionTrigger.Frequency,
                EventName = actionTrigger.EventName,
            };
        }

        /// <summary>
        /// Overwrites the editable fields of an existing row and returns that same instance,
        /// leaving ActionId, ProjectId, status, run times and audit fields untouched. Each child
        /// collection is cleared and rebuilt from the DTO. Children absent from the DTO are
        /// removed, and children present are re-created with their supplied ids, or with new ids
        /// when the id is empty.
        /// </summary>
        internal static TblAction Map(UpdateActionDto actionDto, TblAction action)
        {
            action.ActionName = actionDto.ActionName;
            action.Description = actionDto.Description;
            action.MaxRunTime = actionDto.MaxRunTime;
            action.OnErrorActionId = actionDto.OnErrorActionId;
            action.ParameterJson = actionDto.ParameterJson;
            action.OutputJson = actionDto.OutputJson;
            action.Disabled = actionDto.Disabled;

            action.TblActionEntities.Clear();
            // The DTO's entities, steps and triggers are enumerated directly, so each must be
            // non-null, though any may be empty.
            foreach (var actionEntity in actionDto.ActionEntities)
            {
                action.TblActionEntities.Add(Map(actionEntity));
            }

            action.TblActionSteps.Clear();
            foreach (var actionStep in actionDto.ActionSteps)
            {
                action.TblActionSteps.Add(Map(actionStep));
            }

            // Triggers are rebuilt last. If one cannot be generated, the exception leaves this row
            // with its entities and steps already replaced and its triggers only partly rebuilt.
            action.TblActionTriggers.Clear();
            foreach (var actionTrigger in actionDto.ActionTriggers)
            {
                action.TblActionTriggers.Add(Map(actionTrigger));
            }

            return action;
        }
    }
}
