using System;

namespace valdetor.DatabaseRepository.Models;

/// <summary>
/// Generated Class - Table class for the Table TblTransformerQuery.<br />Source database = ValdetorConfiguration, Server = Server1
/// </summary>
public partial class TblTransformerQuery
{
    /// <summary>
    /// Unique Id for the Transformer Query
    /// </summary>
    public Guid TransformerQueryId { get; set; }

    /// <summary>
    /// The id of the dll file that contains the Transformer Query
    /// </summary>
    public string TransformerQueryDll { get; set; } = null!;

    /// <summary>
    /// The date the Transformer Query was created in Valdetor standard date/time format
    /// </summary>
    public DateTime DateCreated { get; set; }

    /// <summary>
    /// The name of the Process for the Transformer Query
    /// </summary>
    public string ProcessName { get; set; } = null!;

    /// <summary>
    /// The compatible engine version of the Transformer Query - the version of the Engine code base that the transformer was built for.
    /// 2024.11.2.0 this is now stored int the TransformerEngineVersion field instead of in the Release Notes.
    /// </summary>
    public int TransformerEngineVersion { get; set; } = 0;

    /// <summary>
    /// The Name of the Sytem for the Transformer Query. Will be Blank until future versions.
    /// </summary>
    public string SystemName { get; set; } = null!;

    /// <summary>
    /// ReleaseNotes for the Transformer.
    /// </summary>
    public string ReleaseNotes { get; set; } = null!;

    /// <summary>
    /// A zip file of the dll and the config files that are required to run the transformer.
    /// </summary>
    public byte[]? Package { get; set; }
}
