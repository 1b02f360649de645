using System;

namespace valdetor.Engine.ConfigurationLanguage;
/// <summary>
/// Record containing all of the data of a binary dataset.
/// Returned from the .dataset extractor.
/// </summary>
/// <param name="BinaryData">The binary stream representing all of the data in the binary dataset.</param>
/// <param name="DatasetId">The UniqueDatasetId stored in the dataset metadata.</param>
public record BinaryDataset( byte[] BinaryData, Guid DatasetId, string DatasetName, string DatasetDescription, string Source,
    string CaseIdColumnName, string ActivityColumnName, string ActivityTimeColumnName, string ResourceColumnName,
    string ActivityStartTimeColumnName );
