/*
 * Builds a registry of view mappers from injected mapper lists, then answers lookups that turn an
 * operator name, block, editor type or operator type into a mapper and its view or editor type.
 * The constructor stamps each source mapper's ID first, because RegisterMapperList sorts by
 * display name, de-duplicates by that ID and copies the survivors into the shared list. Every
 * lookup scans that list in registration order. When a lookup finds no match it logs and returns a
 * fresh error mapper instead of null, so the view and editor getters can read its properties
 * directly. GetFilteredViewMapper narrows any list by environment and access-role strings, and a
 * static cache keeps reflection-based short-name type resolution across all instances.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Serilog;

namespace valdetor.BlockViews
{
    public class ValdetorViewFactory
    {
        /// <summary>
        /// Static, so resolved names are shared by every factory instance. A name that resolved to
        /// null is stored as null and stays unresolved for the life of the process, even if a
        /// matching assembly loads later.
        /// </summary>
        private static readonly ConcurrentDictionary<string, Type> _operatorTypeCache = new ConcurrentDictionary<string, Type>(StringComparer.Ordinal);

        /// <summary>
        /// Grows with each RegisterMapperList call and is never cleared. Its order decides which
        /// mapper wins when several share an OperatorName.
        /// </summary>
        private List<ValdetorViewMapper> _viewMapperList;
        /// <summary>
        /// Returns the live list, not a copy, so changes made by callers change what later lookups
        /// find.
        /// </summary>
        public List<ValdetorViewMapper> ViewMapperList { get { return _viewMapperList; } }

        public IEnumerable<IValdetorViewMapperList> ValdetorViewMapperLists { get; }

        public ValdetorViewFactory(IEnumerable<IValdetorViewMapperList> valdetorViewMapperLists)
        {
            _viewMapperList = new List<ValdetorViewMapper>();
            ValdetorViewMapperLists = valdetorViewMapperLists;

            foreach (var mapperList in valdetorViewMapperLists)
            {
                // IDs must exist before RegisterMapperList, because its DistinctBy keys on ID.
                // SetID throws InvalidOperationException for a mapper with neither OperatorType
                // nor OperatorName, which aborts construction.
                mapperList.Data.ForEach(x => x.SetID());
                RegisterMapperList(mapperList);
            }
        }

        public void RegisterMapperList(IValdetorViewMapperList mapperList)
        {
            // DistinctBy keeps the first occurrence after sorting. For two mappers with ID
            // "Foo_null" and display names "B" and "A", the "A" one is kept. De-duplication only
            // works within this list, so a duplicate of an already registered mapper is still
            // appended. Mappers whose SetID was never called all share a null ID, and only one of
            // them survives.
            foreach (var mapper in mapperList.Data.OrderBy(x => x.DisplayName).DistinctBy(x => x.ID).ToList())
            {
                // The copy keeps the registry separate from the source objects.
                // RequiresNewFeatures is not copied and stays false. ID is private and must be
                // recomputed below.
                ValdetorViewMapper newMapper = new()
                {
                    BlockEnvironment = mapper.BlockEnvironment,
                    BlockType = mapper.BlockType,
                    BlockViewAccess = mapper.BlockViewAccess,
                    Category = mapper.Category,
                    Description = mapper.Description,
                    DisplayName = mapper.DisplayName,
                    Hidden = mapper.Hidden,
                    OperatorName = mapper.OperatorName,
                    ProcessName = mapper.ProcessName,
                    AutoTitleEnabled = mapper.AutoTitleEnabled,
                    OperatorType = mapper.OperatorType,
                    EditorType = mapper.EditorType,
                    ViewType = mapper.ViewType,
                    MiniViewType = mapper.MiniViewType,
                    ExcludeFromOrFilter = mapper.ExcludeFromOrFilter,
                    UsageFrequencyPercent = mapper.UsageFrequencyPercent
                };
                newMapper.SetID();
                _viewMapperList.Add(newMapper);
            }
        }


        /// <summary>
        /// Filters in two stages, first by environment and then by access role. The strings must
        /// match exactly and case-sensitively. Null or unknown strings skip their stage. For
        /// example, "Demo" with "USER" keeps mappers whose environment has the Demo or All flag and
        /// whose access has the User or All flag.
        /// </summary>
        public List<ValdetorViewMapper> GetFilteredViewMapper(string blockEnvironment, string blockViewAccess, List<ValdetorViewMapper> viewMappers)
        {
            List<ValdetorViewMapper> viewMapperByEnvironment = new List<ValdetorViewMapper>();

            switch (blockEnvironment)
            {
                case "Development":
                    viewMapperByEnvironment = viewMappers.Where(x => x.BlockEnvironment.HasFlag(EBlockEnvironment.All) || x.BlockEnvironment.HasFlag(EBlockEnvironment.Development)).ToList();
                    break;

                case "Demo":
                    viewMapperByEnvironment = viewMappers.Where(x => x.BlockEnvironment.HasFlag(EBlockEnvironment.All) || x.BlockEnvironment.HasFlag(EBlockEnvironment.Demo)).ToList();
                    break;

                case "Staging":
                    viewMapperByEnvironment = viewMappers.Where(x => x.BlockEnvironment.HasFlag(EBlockEnvironment.All) || x.BlockEnvironment.HasFlag(EBlockEnvironment.Staging)).ToList();
                    break;

                case "Production":
                    viewMapperByEnvironment = viewMappers.Where(x => x.BlockEnvironment.HasFlag(EBlockEnvironment.All) || x.BlockEnvironment.HasFlag(EBlockEnvironment.Production)).ToList();
                    break;

                default:
                    // Reuses the input list itself rather than a copy. If both switches fall to
                    // default, the caller's own list object is returned.
                    viewMapperByEnvironment = viewMappers;
                    break;
            }

            List<ValdetorViewMapper> results = new List<ValdetorViewMapper>();

            switch (blockViewAccess)
            {
                case "ADMINISTRATOR":
                    results = viewMapperByEnvironment.Where(x => x.BlockViewAccess.HasFlag(EBlockViewAccess.All) || x.BlockViewAccess.HasFlag(EBlockViewAccess.Administrator)).ToList();
                    break;

                case "ITADMIN":
                    results = viewMapperByEnvironment.Where(x => x.BlockViewAccess.HasFlag(EBlockViewAccess.All) || x.BlockViewAccess.HasFlag(EBlockViewAccess.ITAdmin)).ToList();
                    break;

                case "ANALYST":
                    results = viewMapperByEnvironment.Where(x => x.BlockViewAccess.HasFlag(EBlockViewAccess.All) || x.BlockViewAccess.HasFlag(EBlockViewAccess.Analyst)).ToList();
                    break;

                case "USER":
                    results = viewMapperByEnvironment.Where(x => x.BlockViewAccess.HasFlag(EBlockViewAccess.All) || x.BlockViewAccess.HasFlag(EBlockViewAccess.User)).ToList();
                    break;

                default:
                    results = viewMapperByEnvironment;
                    break;
            }

            return results;
        }


        /// <summary>
        /// GetMapper never returns null, so this yields null only when a registered mapper has no
        /// EditorType. Unmatched names get the error mapper's editor.
        /// </summary>
        public Type GetEditorViewType(string operatorName)
        {
            var mapper = GetMapper(operatorName);
            if (mapper.EditorType != null)
            {
                return mapper.EditorType;
            }
            else
            {
                return null;
            }
        }

        public Type GetEditorViewType(valdetor.Engine.Blocks.BaseBlock block)
        {
            // The block's operator type name is the key matched against OperatorName.
            return GetEditorViewType(block.GetOperatorTypeName());
        }

        /// <summary>
        /// Resolves a runtime CLR Type from an operator type name. Returns null if the name is empty or
        /// the CLR type cannot be found.
        /// </summary>
        public Type GetOperatorType(string operatorTypeName)
        {
            if (string.IsNullOrEmpty(operatorTypeName))
            {
                return null;
            }
            // The name must include the namespace, because both Type.GetType and Assembly.GetType
            // match full names and not short ones.
            return GetInstanceType(operatorTypeName);
        }

        public Type GetViewType(string operatorName, bool isEnrichment = false, bool miniMode = false)
        {
            // isEnrichment only changes which error mapper GetMapper returns when no registered
            // mapper matches.
            var mapper = GetMapper(operatorName, isEnrichment);
            // Mini mode falls back to BlankView when no mini view is set; full mode returns null
            // instead, which callers such as ValdetorViewHelper replace with UnknownView.
            if (miniMode)
            {
                if (mapper.MiniViewType != null)
                {
                    return mapper.MiniViewType;
                }
                else
                {
                    return typeof(BlankView);
                }
            }
            else
            {
                if (mapper.ViewType != null)
                {
                    return mapper.ViewType;
                }
                else
                {
                    return null;
                }
            }
        }

        public Type GetViewType(valdetor.Engine.Blocks.BaseBlock block, bool miniMode = false)
        {
            return GetViewType(block.GetOperatorTypeName(), false, miniMode);
        }

        public Type GetViewType(valdetor.Engine.EnrichmentAPI.EnrichmentBlock block)
        {
            // A null block or operator passes a null name. GetMapper then falls back to the
            // enrichment error mapper, unless a registered mapper has a null OperatorName.
            return GetViewType(block?.Operator?.OperatorName, true, false);
        }

        /// <summary>
        /// Type.GetType alone finds only types in the calling assembly or core library unless the
        /// name is assembly-qualified. The loop searches every other loaded assembly. Nothing here
        /// is cached, so assemblies loaded later are still found.
        /// </summary>
        private Type GetInstanceType(string strFullyQualifiedName)
        {
            Type? type = Type.GetType(strFullyQualifiedName);
            if (type != null)
                return type;
            foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                type = asm.GetType(strFullyQualifiedName);
                if (type != null)
                    return type;
            }

            return null;
        }

        /// <summary>
        /// Walks every loaded assembly and returns the first CLR type whose Name matches the given short name.
        /// Results are cached per name.
        /// </summary>
        private static Type ResolveOperatorType(string operatorShortName)
        {
            return _operatorTypeCache.GetOrAdd(operatorShortName, name =>
            {
                foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    Type[] types;
                    try
                    {
                        types = assembly.GetTypes();
                    }
                    catch (ReflectionTypeLoadException ex)
                    {
                        // When some types fail to load, the exception's Types array holds nulls in
                        // their place. OfType drops those nulls so the search still covers the
                        // loadable types.
                        types = ex.Types.OfType<Type>().ToArray();
                    }
                    foreach (var candidate in types)
                    {
                        // Only the short Name is compared, case-sensitively. If two namespaces
                        // share a name, the first type in assembly enumeration order wins.
                        if (candidate.Name == name)
                            return candidate;
                    }
                }
                return null;
            });
        }

        /// <summary>
        /// Exact, case-sensitive match on OperatorName, and the first registered match wins.
        /// </summary>
        public ValdetorViewMapper GetMapper(string operatorTypeName, bool isEnrichment = false)
        {
            foreach (var mapper in _viewMapperList)
            {
                if (mapper.OperatorName == operatorTypeName)
                {
                    return mapper;
                }
            }

            // Fallback for operator names without a mapper row: enrichment operators get the enrichment
            // error placeholder, all other operators get the generic error mapper.
            var resolvedOperatorType = !isEnrichment ? ResolveOperatorType(operatorTypeName) : null;
            // A non-enrichment call still gets the enrichment fallback when the short name
            // resolves to a type implementing IEnrichmentOperator. Such a miss is logged at Debug
            // rather than Error.
            var isEnrichmentOperator = isEnrichment
                || (resolvedOperatorType != null && typeof(valdetor.Engine.EnrichmentAPI.IEnrichmentOperator).IsAssignableFrom(resolvedOperatorType));

            if (isEnrichmentOperator)
            {
                Log.Debug("No view mapper registered for enrichment operator: {OperatorTypeName}", operatorTypeName);
            }
            else
            {
                Log.Error("Invalid type: {OperatorTypeName}", operatorTypeName);
            }
            if (isEnrichmentOperator)
            {
                // Each miss builds a new mapper that is not added to the registry and has no ID.
                return new ValdetorViewMapper
                {
                    OperatorName = operatorTypeName,
                    BlockType = valdetor.Studio.Types.EBlockType.UnknownBlockType,
                    ViewType = typeof(CommonViews.Errors.EnrichmentErrorDisplay),
                    EditorType = typeof(CommonViews.Errors.EnrichmentErrorEditor),
                    Category = "Error",
                    DisplayName = "Error"
                };
            }
            return new ValdetorViewMapper
            {
                OperatorName = operatorTypeName,
                BlockType = valdetor.Studio.Types.EBlockType.UnknownBlockType,
                DisplayName = "Error",
                ViewType = typeof(CommonViews.Errors.ErrorDisplay),
                EditorType = typeof(CommonViews.Errors.ErrorEditor),
                Category = "Error"
            };
        }


        /// <summary>
        /// Matches by the editor type's short Name. This assumes every registered mapper has a
        /// non-null EditorType, since it is read without a check.
        /// </summary>
        public ValdetorViewMapper GetMapperFromEditorType(Type editorType)
        {
            foreach (var mapper in _viewMapperList)
            {
                if (mapper.EditorType.Name.Equals(editorType.Name))
                {
                    return mapper;
                }
            }
            Log.Error("Invalid type: " + editorType.Name);
            // This fallback leaves OperatorName unset, unlike the other error mappers.
            return new ValdetorViewMapper
            {
                DisplayName = "Error",
                BlockType = valdetor.Studio.Types.EBlockType.UnknownBlockType,
                Category = "Error",
                EditorType = typeof(CommonViews.Errors.ErrorEditor),
                ViewType = typeof(CommonViews.Errors.ErrorDisplay)
            };
        }


        /// <summary>
        /// Compares OperatorName with the type's short Name. Unlike the string overload, this never
        /// resolves types and never returns the enrichment fallback.
        /// </summary>
        public ValdetorViewMapper GetMapper(Type operatorType)
        {
            foreach (var mapper in _viewMapperList)
            {
                if (mapper.OperatorName.Equals(operatorType.Name))
                {
                    return mapper;
                }
            }
            Log.Error("Invalid type: " + operatorType.Name);
            return new ValdetorViewMapper
            {
                OperatorName = operatorType.Name,
                DisplayName = "Error",
                BlockType = valdetor.Studio.Types.EBlockType.UnknownBlockType,
                EditorType = typeof(CommonViews.Errors.ErrorEditor),
                ViewType = typeof(CommonViews.Errors.ErrorDisplay),
                Category = "Error"
            };
        }
    }
}
