namespace valdetor.Engine.EnrichmentAPI;

using System;
using valdetor.Engine.Model.Super;

//**************************************************************
/// <summary>
/// Interface for implementing an Enrichment Operation. These are raw operations that require 
/// no user input to operate (other than the loaded data). Enrichment operators are designed
/// to combine all of the required and optional preparation steps for a specific type of app.
/// 
/// For example, a Process Mining enrichment operator may create all virtual fields that are 
/// required such as module name, step number, step name, calendar days, business hours passed
/// Activity Case Flag, Activity Visit Flag, Was completed flag or others. These virtual fields
/// may consume 5 seconds of computational time on a large 200,000 case log with 3.2 million
/// events. These virtual fields may be stored for future use, however, these virtual fields
/// invalidate other loaded log cache items anytime that a log is published.
/// 
/// Enrichment operators on the other hand create one or many operations that produce one or many
/// additional virtual fields/tables (as defined by the enrichment log) and store that result as
/// part of the enrichment log. The log can then be re-loaded by the event log file tracker and
/// contain those virtual columns without impacting existing cached log files.
/// 
/// When a enrichment buidler / editing screen is opened up. The enrichment operator (such as
/// CreateProcessMiningPredicates) can be called to execute the process mining preparation
/// steps, and then the virtual fields that are created can be used in the log filtering dialog
/// as these virtual fields become available on the current log that has been prepared.
/// 
/// An operator for the valdetor.Enrichment class is used to called the function and return a 
/// log that has been enriched.
/// </summary>
public interface IEnrichmentOperator
{
    /// <summary>
    /// The name of the operator being executed. 
    /// </summary>
    string OperatorName { get; }

    /// <summary>
    /// Called once when this block is executed in an enrichment.
    ///
    /// This function has two purpose. 1) to Execute an enrichment operation on an event log either
    /// through external process invocations, or algorythm calls generating additional virtual fields
    /// or creating additional columns of data on the log.
    /// 
    /// 2) To connect this operator to the Event Log Editing user interface component. The user
    /// interface component can pass in a flag that will allow the operator to call back into the
    /// user interface code. This would be used for user comments or other types of user interactions
    /// that may need access to the original datasets.
    ///  
    /// </summary>
    /// <param name="log">The current event log that is being enriched</param>
    /// <returns>The event log that has been prepared</returns>
    SuperLog Execute (SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings);

    /// <summary>
    /// Uses a JSON Serializer to serialize the operator settings and return those settings as a string.
    /// </summary>
    /// <returns>The JSON serialized string that contins the settings values</returns>
    string SaveSettingsToString ();

    /// <summary>
    /// Takes a JSON encoded string of settings values and serializes those settings into
    /// the operator. Note that this Serialize function not yet implemented, therefore at this
    /// time the user interface code is re-poplating the saved settings.
    /// </summary>
    /// <param name="text"></param>
    void LoadSettingsFromText (string text);

    /// <summary>
    /// Determines if this operator has already been executed on the provided log. This is used
    /// to avoid re-running operators unnecessarily. For example, a virtual field calculation or 
    /// Event Column may have an implementation class that checks for the presence of a specific
    /// virtual field, did that virtual field previously have a signature that when stored would
    /// be different. If so this operator may return that it is not already started.
    /// </summary>
    /// <param name="log">The log to check for previous execution against.</param>
    /// <returns></returns>
    bool IsAlreadyCalculated (SuperLog log);

    /// <summary>
    /// Get the stdout equivelent of the Execute Step
    /// </summary>
    /// <returns></returns>
    string GetOutputText () => null;

    /// <summary>
    /// Get the Standard Error stream text.
    /// </summary>
    /// <returns></returns>
    string GetErrorText () => null;
}
