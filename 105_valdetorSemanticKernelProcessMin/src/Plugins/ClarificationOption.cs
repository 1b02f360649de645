using System.Collections.Generic;
using System.ComponentModel;
using Microsoft.SemanticKernel;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Helpers;
using valdetor.Engine.Blocks.Calculator;
using valdetor.Engine.Blocks.Calculator.Calculator;
using valdetor.Engine.Blocks.Withholding;
using valdetor.Engine.Blocks.Withholding.Table;
using valdetor.Engine.Blocks.Table.Table;
using valdetor.Engine.Blocks.Table.Column;
using valdetor.Engine.Blocks.Table.View;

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
