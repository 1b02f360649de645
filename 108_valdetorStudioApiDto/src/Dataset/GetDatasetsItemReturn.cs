/*
 * Record describing one dataset in a listing: its ids, name, owning project and audit fields, plus
 * optional source-column names and two flags. DatasetId, DatasetName, ProjectId and DateCreated
 * are required and must be set at construction; other members may stay null or false.
 */
namespace valdetor.Studio.Api.Dto.Dataset
{
    public record GetDatasetsItemReturn
    {
        public required Guid DatasetId { get; set; }

        public required string DatasetName { get; set; }

        public string? DatasetDescription { get; set; }

        public required Guid ProjectId { get; set; }

        public required DateTime DateCreated { get; set; }

        public DateTime? DateModified { get; set; }

        public Guid? CreatedBy { get; set; }

        public Guid? ModifiedBy { get; set; }

        public string? CaseIdColumnName { get; set; }

        public string? ActivityColumnName { get; set; }

        public string? TimeColumnName { get; set; }

        public string? ResourceColumnName { get; set; }

        public string? BeginTimeColumnName { get; set; }

        public string? ExpectedOrderColumnName { get; set; }

        public bool UseDateOnlySorting { get; set; }

        public bool UseOnlyEventColumns { get; set; }

        public string? Source { get; set; }
    }
}
