/*
 * Holds one option's parameters as a name-to-value map, which stays null until set, along with a
 * description that starts as an empty string rather than null.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Microsoft.SemanticKernel;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Helpers;

namespace valdetor.SemanticKernel.ProcessMining.Plugins;

public class ClarificationOption
{
    /// <summary>
    /// Parameters needed to execute this option.
    /// </summary>
    public Dictionary<string, object>? Parameters { get; set; }

    /// <summary>
    /// Human-readable description of this option.
    /// </summary>
    public string Description { get; set; } = "";
}
