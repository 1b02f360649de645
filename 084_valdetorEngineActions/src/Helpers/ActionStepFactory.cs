/*
 * Builds an action step from the simple name of its type by scanning every type in every assembly
 * loaded in the current domain. It creates the first match that derives from ActionStepBase, then
 * applies the optional settings and description. When nothing fits, it logs every loaded assembly
 * and the step-like types in valdetor.Studio.ActionSteps before throwing, so the log shows what
 * could have been found.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using valdetor.Engine.Actions.Steps;
using Newtonsoft.Json;

namespace valdetor.Engine.Actions.Helpers
{
	public static class ActionStepFactory
	{
		public static ActionStepBase Generate ( [ NotNull ] string actionStepType , string settings = null , string description = null )
		{
			// Null or empty names are rejected with an exception before any assembly is scanned.
			ArgumentException.ThrowIfNullOrEmpty ( actionStepType ) ;

			valdetor.SuperLogging.Log.Information ( $"[ActionStepFactory] Searching for action step type: '{actionStepType}'" ) ;
			var valdetorError = new ActionStepValdetorError ( ) ;
			var allAssemblies = AppDomain.CurrentDomain.GetAssemblies ( ) ;
			valdetor.SuperLogging.Log.Information ( $"[ActionStepFactory] Searching {allAssemblies.Length} loaded assemblies" ) ;

			foreach ( var assembly in allAssemblies )
			{
				Type [ ] types ;
				try
				{
					types = assembly.GetTypes ( ) ;
				}
				catch ( ReflectionTypeLoadException ex )
				{
					// Some types couldn't be loaded, but we can still get the ones that loaded successfully
					valdetor.SuperLogging.Log.Warning ( $"[ActionStepFactory] ReflectionTypeLoadException for assembly {assembly.GetName ( ).Name}: {ex.Message}" ) ;
					// ex.Types holds null for each type that failed to load, so those slots are
					// dropped to keep the name check below from dereferencing null.
					types = ex.Types.Where ( t => t != null ).ToArray ( ) ;
				}
				foreach ( var type in types )
				{
					// Matching uses the simple name only, without the namespace, so the first type
					// enumerated with that name wins; a same-named type that isn't a step is
					// skipped and the search goes on.
					if ( type.Name == actionStepType )
					{
						valdetor.SuperLogging.Log.Information ( $"[ActionStepFactory] Found type '{actionStepType}' in assembly '{assembly.GetName ( ).Name}'" ) ;
						// Activator needs a public parameterless constructor here; a type without
						// one throws rather than reaching the check below.
						var instance = Activator.CreateInstance( type ) ;
						if ( instance is not ActionStepBase step )
						{
							valdetor.SuperLogging.Log.Warning ( $"[ActionStepFactory] Type '{actionStepType}' found but couldn't create instance or not ActionStepBase" ) ;
							continue ;
						}

						// With no settings the step keeps the defaults from its constructor; the
						// description is always assigned, so a null argument leaves it null.
						if ( settings != null )
							step.LoadSettings ( settings ) ;
						step.Description = description ;
						valdetor.SuperLogging.Log.Information ( $"[ActionStepFactory] Successfully created action step: '{actionStepType}'" ) ;
						return step ;
					}
				}
			}

			// Log failure and what assemblies were searched
			valdetor.SuperLogging.Log.Error ( $"[ActionStepFactory] FAILED to find action step type: '{actionStepType}'" ) ;
			valdetor.SuperLogging.Log.Error ( $"[ActionStepFactory] Dumping all {allAssemblies.Length} loaded assemblies:" ) ;
			// Sorted by full name so the dump is easy to scan.
			foreach ( var asm in allAssemblies.OrderBy ( a => a.FullName ) )
			{
				valdetor.SuperLogging.Log.Error ( $"[ActionStepFactory]   - {asm.GetName ( ).Name}" ) ;
			}

			// Check if valdetor.Studio.ActionSteps is loaded specifically
			var studioAssembly = allAssemblies.FirstOrDefault ( a => a.GetName ( ).Name == "valdetor.Studio.ActionSteps" ) ;
			if ( studioAssembly != null )
			{
				valdetor.SuperLogging.Log.Error ( $"[ActionStepFactory] valdetor.Studio.ActionSteps IS loaded: {studioAssembly.FullName}" ) ;
				valdetor.SuperLogging.Log.Error ( $"[ActionStepFactory] Types in valdetor.Studio.ActionSteps:" ) ;
				try
				{
					foreach ( var t in studioAssembly.GetTypes ( ).Where ( t => t.Name.Contains ( "ActionStep" ) ) )
					{
						valdetor.SuperLogging.Log.Error ( $"[ActionStepFactory]     - {t.Name}" ) ;
					}
				}
				catch ( ReflectionTypeLoadException ex )
				{
					valdetor.SuperLogging.Log.Error ( $"[ActionStepFactory] ReflectionTypeLoadException loading types: {ex.Message}" ) ;
					foreach ( var loaderEx in ex.LoaderExceptions.Where ( e => e != null ) )
					{
						valdetor.SuperLogging.Log.Error ( $"[ActionStepFactory]   LoaderException: {loaderEx.Message}" ) ;
					}
				}
			}
			else
			{
				valdetor.SuperLogging.Log.Error ( $"[ActionStepFactory] CRITICAL: valdetor.Studio.ActionSteps assembly is NOT loaded!" ) ;
			}

			throw new ArgumentException ( "Couldn't generate Step: " + actionStepType ) ;
		}
	}
}
