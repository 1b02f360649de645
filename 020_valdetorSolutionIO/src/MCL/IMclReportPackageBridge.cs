/*
 * Declares a delegate for running an enrichment on a dataset pipeline, and a bridge that exports a
 * report package as zip bytes or imports one.
 */
using System;
using System.Threading.Tasks;

namespace valdetor.SolutionIO.MCL
{
    public delegate Task RunEnrichment (DatabaseRepository.Models.TblDatasetPipeline pipeLine);
    public interface IMclReportPackageBridge
    {
        Task<byte[]> CreateZipBytesAsync(Guid packageId, string tenantName);
        Task ImportFromZipAsync(MclReportPackageImportArgs args);
    }
}
