using System;
using System.Collections.Generic;
using System.Linq;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;
using valdetor.Studio.Api.Dto.EnrichmentBlock;
using valdetor.SuperLogging;

namespace valdetor.Studio.Shared.Services
{
    /// <summary>
    /// Service for managing enrichment blocks within enrichment notebooks.
    /// Enrichment blocks are operators that transform data (Cleanup, Attributes, Activities, etc.)
    /// </summary>
    public class EnrichmentBlockService
    {
        private readonly ValdetorDbService _dbService;

        /// <summary>
        /// Initializes a new instance of the EnrichmentBlockService.
        /// </summary>
        /// <param name="dbService">The database service for data access.</param>
        public EnrichmentBlockService(ValdetorDbService dbService)
        {
            ArgumentNullException.ThrowIfNull(dbService, nameof(dbService));
            _dbService = dbService;
        }

        /// <summary>
        /// Gets all enrichment blocks for a notebook in execution order.
        /// </summary>
        /// <param name="notebookId">The enrichment notebook ID.</param>
        /// <returns>Ordered list of enrichment blocks with metadata.</returns>
        public EnrichmentBlockListReturn GetBlocks(Guid notebookId)
        {
            // Blocks arrive sorted by BlockOrder; TotalCount is taken from the same array, so it
            // always equals the number of mapped blocks.
            var blocks = _dbService.Database.EnrichmentBlocks.GetBlocksInOrder(notebookId);

            var result = new EnrichmentBlockListReturn
            {
                NotebookId = notebookId,
                TotalCount = blocks.Length,
                Blocks = blocks.Select(MapToDto).ToList()
            };

            return result;
        }

        /// <summary>
        /// Gets a single enrichment block by ID.
        /// </summary>
        /// <param name="blockId">The enrichment block ID.</param>
        /// <returns>Block metadata, or null if not found.</returns>
        public EnrichmentBlockReturn GetBlock(Guid blockId)
        {
            // Returns null rather than throwing when the id is unknown; callers must check.
            var block = _dbService.Database.EnrichmentBlocks.Get(blockId);
            if (block == null)
            {
                return null;
            }
            return MapToDto(block);
        }

        /// <summary>
        /// Creates a new enrichment block in the notebook.
        /// </summary>
        /// <param name="notebookId">The enrichment notebook ID.</param>
        /// <param name="request">Block creation request.</param>
        /// <param name="createdBy">User ID creating the block.</param>
        /// <returns>The created block, or null if creation failed.</returns>
        public EnrichmentBlockReturn CreateBlock(
            Guid notebookId,
            CreateEnrichmentBlockRequest request,
            Guid? createdBy)
        {
            // Any exception, including a null request or BlockType, is logged and turned into a
            // null return, so callers cannot tell a bad request from a storage failure.
            try
            {
                // Calculate the order position
                var order = CalculateBlockOrder(notebookId, request.InsertAfterBlockId);

                // Map block type string to operator type number
                var operatorType = MapBlockTypeToOperatorType(request.BlockType);

                // The order is computed from a separate read, so two concurrent inserts after the
                // same block can receive the same BlockOrder.
                var tblBlock = new TblEnrichmentBlock
                {
                    EnrichmentBlockId = Guid.NewGuid(),
                    EnrichmentNotebookId = notebookId,
                    BlockOrder = order,
                    OperatorName = request.OperatorName,
                    Title = request.Name,
                    Description = request.Description,
                    OperatorType = operatorType,
                    OperatorSettings = request.Configuration,
                    CreatedBy = createdBy,
                    Version = 1
                };

                // The DTO is mapped from the returned row so values filled in by the repository
                // appear in the response.
                var saved = _dbService.Database.EnrichmentBlocks.Add(tblBlock);
                Log.Information($"Created enrichment block {saved.EnrichmentBlockId} in notebook {notebookId}");

                return MapToDto(saved);
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Failed to create enrichment block in notebook {notebookId}");
                return null;
            }
        }

        /// <summary>
        /// Updates an enrichment block's metadata.
        /// </summary>
        /// <param name="blockId">The block ID to update.</param>
        /// <param name="request">Update request with new values.</param>
        /// <param name="modifiedBy">User ID making the update.</param>
        /// <returns>Updated block, or null if not found.</returns>
        public EnrichmentBlockReturn UpdateBlock(
            Guid blockId,
            UpdateEnrichmentBlockRequest request,
            Guid? modifiedBy)
        {
            try
            {
                var existing = _dbService.Database.EnrichmentBlocks.Get(blockId);
                if (existing == null)
                {
                    Log.Warning($"Enrichment block {blockId} not found for update");
                    return null;
                }

                // Null fields mean "leave unchanged"; an empty string is still written, so
                // clearing a value requires sending an empty string rather than null.
                if (request.Name != null)
                    existing.Title = request.Name;
                if (request.Description != null)
                    existing.Description = request.Description;
                if (request.Configuration != null)
                    existing.OperatorSettings = request.Configuration;

                // Modification stamps are set on every successful update, even when every request
                // field was null.
                existing.DateModified = DateTime.UtcNow;
                existing.ModifiedBy = modifiedBy;

                _dbService.Database.EnrichmentBlocks.Update(existing);
                Log.Information($"Updated enrichment block {blockId}");

                return MapToDto(existing);
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Failed to update enrichment block {blockId}");
                return null;
            }
        }

        /// <summary>
        /// Deletes an enrichment block.
        /// </summary>
        /// <param name="blockId">The block ID to delete.</param>
        /// <returns>True if deleted, false if not found.</returns>
        public bool DeleteBlock(Guid blockId)
        {
            try
            {
                // Looking the block up first lets a missing block be reported as a warning; Remove
                // can still return false if the row vanishes in between.
                var existing = _dbService.Database.EnrichmentBlocks.Get(blockId);
                if (existing == null)
                {
                    Log.Warning($"Enrichment block {blockId} not found for deletion");
                    return false;
                }

                var removed = _dbService.Database.EnrichmentBlocks.Remove(blockId);
                if (removed)
                {
                    Log.Information($"Deleted enrichment block {blockId}");
                }
                return removed;
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Failed to delete enrichment block {blockId}");
                return false;
            }
        }

        /// <summary>
        /// Toggles the disabled state of an enrichment block.
        /// </summary>
        /// <param name="blockId">The block ID.</param>
        /// <param name="isDisabled">True to disable, false to enable.</param>
        /// <param name="modifiedBy">User ID making the change.</param>
        /// <returns>True if updated, false if not found.</returns>
        public bool SetBlockDisabled(Guid blockId, bool isDisabled, Guid? modifiedBy)
        {
            try
            {
                // The repository does the lookup itself, so a false result covers only a missing
                // block; exceptions are also reported as false.
                var result = _dbService.Database.EnrichmentBlocks.SetDisabled(blockId, isDisabled, modifiedBy);
                if (result)
                {
                    Log.Information($"Set enrichment block {blockId} disabled={isDisabled}");
                }
                else
                {
                    Log.Warning($"Enrichment block {blockId} not found for disable operation");
                }
                return result;
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Failed to set disabled state for enrichment block {blockId}");
                return false;
            }
        }

        /// <summary>
        /// Reorders enrichment blocks in the notebook to match the provided order.
        /// </summary>
        /// <param name="notebookId">The notebook ID.</param>
        /// <param name="blockIds">List of block IDs in desired execution order.</param>
        /// <param name="modifiedBy">User ID making the change.</param>
        /// <returns>Response with updated block order.</returns>
        public ReorderEnrichmentBlocksResponse ReorderBlocks(
            Guid notebookId,
            List<Guid> blockIds,
            Guid? modifiedBy)
        {
            var response = new ReorderEnrichmentBlocksResponse
            {
                NotebookId = notebookId
            };

            try
            {
                var existingBlocks = _dbService.Database.EnrichmentBlocks.GetBlocksInOrder(notebookId);
                // An empty notebook returns a response with no BlockOrder entries and BlockCount
                // left at its default.
                if (existingBlocks.Length == 0)
                {
                    response.Warnings.Add("Notebook has no blocks to reorder");
                    return response;
                }

                var existingBlockIds = existingBlocks.Select(b => b.EnrichmentBlockId).ToHashSet();

                // Check for blocks in the request that don't exist in notebook
                var unknownBlockIds = blockIds.Where(id => !existingBlockIds.Contains(id)).ToList();
                // Unknown ids are reported but otherwise ignored; the reorder still proceeds with
                // the known ones.
                if (unknownBlockIds.Count > 0)
                {
                    response.Warnings.Add($"Block IDs not found in notebook: {string.Join(", ", unknownBlockIds)}");
                }

                // Filter to only valid block IDs that exist
                var validBlockIds = blockIds.Where(id => existingBlockIds.Contains(id)).ToList();

                // Check for missing blocks - blocks not included in the request
                // These will be appended at the end in their current order
                var missingBlockIds = existingBlockIds.Except(validBlockIds).ToList();
                // Blocks the caller left out keep their relative order and go after the requested
                // ones, so every existing block still ends up with a distinct order.
                if (missingBlockIds.Count > 0)
                {
                    response.Warnings.Add($"Some blocks not included in reorder request (will be appended at end): {missingBlockIds.Count} blocks");
                    // Add missing blocks at the end, preserving their current order
                    var missingBlocksOrdered = existingBlocks
                        .Where(b => missingBlockIds.Contains(b.EnrichmentBlockId))
                        .OrderBy(b => b.BlockOrder)
                        .ToList();
                    validBlockIds.AddRange(missingBlocksOrdered.Select(b => b.EnrichmentBlockId));
                }

                // Update order for each valid block using large gaps for easy insertion later
                for (int i = 0; i < validBlockIds.Count; i++)
                {
                    // Duplicate ids in the request are kept, so a block listed twice is updated
                    // twice and ends up at its later position, and BlockCount overcounts.
                    var blockId = validBlockIds[i];
                    // Find the block by ID to avoid mismatch when filtering invalid IDs
                    var block = existingBlocks.First(b => b.EnrichmentBlockId == blockId);
                    // Orders are reassigned as 10000, 20000, 30000 and so on, which restores wide
                    // gaps that repeated midpoint inserts would otherwise shrink.
                    var newOrder = (decimal)(i + 1) * 10000;
                    block.BlockOrder = newOrder;
                    block.DateModified = DateTime.UtcNow;
                    block.ModifiedBy = modifiedBy;
                    // Each block is saved on its own; an exception partway through leaves earlier
                    // blocks renumbered and later ones unchanged.
                    _dbService.Database.EnrichmentBlocks.Update(block);

                    response.BlockOrder.Add(new EnrichmentBlockOrderItem
                    {
                        BlockId = block.EnrichmentBlockId,
                        Position = i,
                        Order = newOrder,
                        Name = block.Title
                    });
                }

                response.BlockCount = validBlockIds.Count;
                Log.Information($"Reordered {validBlockIds.Count} enrichment blocks in notebook {notebookId}");

                return response;
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Failed to reorder enrichment blocks in notebook {notebookId}");
                // The exception message is put into the response so the caller sees why the order
                // may be only partly applied.
                response.Warnings.Add($"Error during reorder: {ex.Message}");
                return response;
            }
        }

        /// <summary>
        /// Gets the current block execution order for a notebook.
        /// </summary>
        /// <param name="notebookId">The notebook ID.</param>
        /// <returns>Ordered list of block IDs and positions.</returns>
        public List<EnrichmentBlockOrderItem> GetBlockOrder(Guid notebookId)
        {
            var blocks = _dbService.Database.EnrichmentBlocks.GetBlocksInOrder(notebookId);

            // Position is the zero-based index in execution order, while Order is the stored sort
            // key.
            return blocks.Select((block, index) => new EnrichmentBlockOrderItem
            {
                BlockId = block.EnrichmentBlockId,
                Position = index,
                Order = block.BlockOrder,
                Name = block.Title
            }).ToList();
        }

        // ========== Private Helpers ==========

        private decimal CalculateBlockOrder(Guid notebookId, Guid? insertAfterBlockId)
        {
            var existingBlocks = _dbService.Database.EnrichmentBlocks.GetBlocksInOrder(notebookId);

            // First block in notebook
            if (existingBlocks.Length == 0)
            {
                // The first block gets 10000, matching the spacing that ReorderBlocks uses.
                return 10000;
            }

            // Insert at end (null means append at end)
            if (insertAfterBlockId == null)
            {
                // Appending adds 10000 to the highest existing order, e.g. 30000 becomes 40000.
                return existingBlocks[existingBlocks.Length - 1].BlockOrder + 10000;
            }

            // Find the block we're inserting after
            var insertAfter = existingBlocks.FirstOrDefault(b => b.EnrichmentBlockId == insertAfterBlockId.Value);
            if (insertAfter == null)
            {
                // Block not found, append at end
                return existingBlocks[existingBlocks.Length - 1].BlockOrder + 10000;
            }

            // Find the next block after insertAfter (if any)
            int afterIndex = Array.IndexOf(existingBlocks, insertAfter);

            // Special case: inserting at the end (after the last block)
            if (afterIndex == existingBlocks.Length - 1)
            {
                // Inserting at the very end - use large order (afterOrder + 10000)
                return insertAfter.BlockOrder + 10000;
            }

            // Here afterIndex is below the last index, so the next block always exists.
            var nextBlockIndex = afterIndex + 1;
            var nextBlock = existingBlocks[nextBlockIndex];

            // Calculate order halfway between the two blocks
            // This allows inserting between blocks while preserving their relative order
            var afterOrder = insertAfter.BlockOrder;
            // This relies on GetBlocksInOrder returning ascending BlockOrder so the next block's
            // order is greater.
            var beforeOrder = nextBlock.BlockOrder;

            // The midpoint keeps both neighbours in place, e.g. between 10000 and 20000 the new
            // block gets 15000; repeated inserts in the same gap halve it each time until decimal
            // precision runs out, and ReorderBlocks renumbering widens it again.
            return (afterOrder + beforeOrder) / 2;
        }

        /// <summary>
        /// Matching ignores case and accepts both the long and short names; an unrecognised or
        /// empty name maps to 0, which is stored without error.
        /// </summary>
        private static int MapBlockTypeToOperatorType(string blockType)
        {
            // A null blockType throws here and ends up as a null return from CreateBlock.
            return blockType.ToLower() switch
            {
                "enrichmentcleanup" or "cleanup" => 1,
                "enrichmentattributes" or "attributes" => 2,
                "enrichmentactivities" or "activities" => 3,
                "enrichmentai" or "ai" => 4,
                "enrichmentpython" or "python" => 5,
                _ => 0
            };
        }

        /// <summary>
        /// This must stay the inverse of MapBlockTypeToOperatorType; type 0 and any other unmapped
        /// value are returned as "Unknown".
        /// </summary>
        private static string MapOperatorTypeToBlockType(int operatorType)
        {
            return operatorType switch
            {
                1 => "EnrichmentCleanUp",
                2 => "EnrichmentAttributes",
                3 => "EnrichmentActivities",
                4 => "EnrichmentAI",
                5 => "EnrichmentPython",
                _ => "Unknown"
            };
        }

        /// <summary>
        /// ModifiedBy is not copied into the DTO.
        /// </summary>
        private static EnrichmentBlockReturn MapToDto(TblEnrichmentBlock block)
        {
            return new EnrichmentBlockReturn
            {
                BlockId = block.EnrichmentBlockId,
                NotebookId = block.EnrichmentNotebookId,
                BlockType = MapOperatorTypeToBlockType(block.OperatorType),
                OperatorName = block.OperatorName,
                Name = block.Title,
                Description = block.Description,
                Order = block.BlockOrder,
                Configuration = block.OperatorSettings,
                IsDisabled = block.IsDisabled,
                DateCreated = block.DateCreated,
                DateModified = block.DateModified,
                CreatedBy = block.CreatedBy
            };
        }
    }
}
