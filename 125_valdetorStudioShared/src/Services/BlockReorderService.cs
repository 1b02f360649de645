/*
 * Keeps a notebook's blocks in order as a singly linked chain: each block's ParentId names the
 * block before it, and the first block points at an id that belongs to no block in the notebook.
 * ReorderBlocks rewrites every block's ParentId from a requested id list. MoveBlock splices one
 * block out of the chain and back in at a new point. GetCurrentBlockOrder walks the chain to
 * report positions. All three use the shared helpers: GetOrderedBlocks turns the stored links into
 * a list, and FindStartBlockId finds the outside id the chain starts from.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;
using valdetor.Studio.Api.Dto.Notebook;
using valdetor.SuperLogging;

namespace valdetor.Studio.Shared.Services
{
    /// <summary>
    /// Service for reordering blocks within notebooks
    /// </summary>
    public class BlockReorderService
    {
        /// <summary>
        /// Every read and write in this class goes through this service's Database property.
        /// </summary>
        private readonly ValdetorDbService _dbService;

        public BlockReorderService(ValdetorDbService dbService)
        {
            // A null service is rejected here, so later calls never reach a missing _dbService.
            ArgumentNullException.ThrowIfNull(dbService);
            _dbService = dbService;
        }

        /// <summary>
        /// Reorder blocks in a notebook by rebuilding the linked list
        /// </summary>
        public ReorderBlocksResponse ReorderBlocks(Guid notebookId, List<Guid> blockIds, Guid? modifiedBy)
        {
            // The response is created before the try so the catch can still return it, along with
            // any warnings and order items added before a failure.
            var response = new ReorderBlocksResponse { NotebookId = notebookId };

            try
            {
                // Load all blocks in the notebook
                var existingBlocks = _dbService.Database.Blocks.GetNotebookBlocks(notebookId).ToList();

                // An empty notebook returns early with a warning, no writes and BlockCount not
                // set.
                if (!existingBlocks.Any())
                {
                    response.Warnings.Add("Notebook has no blocks to reorder");
                    return response;
                }

                // Validate all block IDs exist
                var existingBlockIds = existingBlocks.Select(b => b.BlockId).ToHashSet();
                // Ids that are not in this notebook do not fail the call; they are reported as a
                // warning and then dropped from the order.
                var invalidIds = blockIds.Where(id => !existingBlockIds.Contains(id)).ToList();

                if (invalidIds.Any())
                {
                    response.Warnings.Add($"Block IDs not found in notebook: {string.Join(", ", invalidIds)}");
                }

                // Filter out invalid IDs
                var finalOrder = blockIds.Where(id => existingBlockIds.Contains(id)).Distinct().ToList();

                // If there are missing blocks not in the reorder list, append them at the end
                var missingBlockIds = existingBlockIds.Except(finalOrder).ToList();
                // Blocks the caller left out are kept in the chain: they go after the requested
                // ones, oldest DateCreated first. Example: existing A, B, C, D and a request of
                // [C, X, A, C] gives a warning for X, then finalOrder C, A after Distinct, with B
                // and D appended by creation date.
                if (missingBlockIds.Any())
                {
                    response.Warnings.Add($"Some blocks not included in reorder request (will be appended at end): {missingBlockIds.Count} blocks");
                    var missingBlocks = existingBlocks
                        .Where(b => missingBlockIds.Contains(b.BlockId))
                        .OrderBy(b => b.DateCreated)
                        .Select(b => b.BlockId);
                    finalOrder.AddRange(missingBlocks);
                }

                // Find the start block ID
                var startBlockId = FindStartBlockId(notebookId, existingBlocks);

                // Rebuild the linked list based on new order
                var currentParentId = startBlockId;

                // Each block takes the previous block in finalOrder as its ParentId, and the first
                // takes the start id, so the head still points outside the notebook. Example: with
                // start S and order C, A, B the parents become S, C, A.
                for (var i = 0; i < finalOrder.Count; i++)
                {
                    var blockId = finalOrder[i];
                    // First cannot throw here, because finalOrder holds only ids taken from
                    // existingBlocks.
                    var block = existingBlocks.First(b => b.BlockId == blockId);

                    // Update the parent ID to point to the previous block in the sequence
                    block.ParentId = currentParentId;
                    block.DateModified = DateTime.UtcNow;
                    block.ModifiedBy = modifiedBy;

                    // One Update call per block is made inside the loop, so blocks written before
                    // any exception keep their new ParentId.
                    _dbService.Database.Blocks.Update(block);

                    response.BlockOrder.Add(new BlockOrderItem
                    {
                        BlockId = block.BlockId,
                        Position = i,
                        ParentId = currentParentId,
                        BlockTitle = block.BlockTitle
                    });

                    // Next block's parent is this block
                    currentParentId = block.BlockId;
                }

                response.BlockCount = finalOrder.Count;

                Log.Information($"Reordered {finalOrder.Count} blocks in notebook {notebookId}");

                return response;
            }
            catch (Exception ex)
            {
                // Any exception is logged and becomes a warning, and the caller gets a response
                // with whatever BlockOrder items were added so far, never an exception.
                Log.Error(ex, $"Failed to reorder blocks in notebook {notebookId}");
                response.Warnings.Add($"Error during reorder: {ex.Message}");
                return response;
            }
        }

        /// <summary>
        /// Move a single block to a new position
        /// </summary>
        public valdetor.Studio.Api.Dto.Block.MoveBlockResponse MoveBlock(
            Guid blockId,
            string position,
            Guid? insertAfterBlockId,
            Guid? modifiedBy)
        {
            // A missing block, a missing position and any exception all return null, so callers
            // must null-check the result.
            try
            {
                var block = _dbService.Database.Blocks.Find(blockId);
                if (block == null)
                {
                    Log.Warning($"Block {blockId} not found for move operation");
                    return null;
                }

                var notebookId = block.NotebookId;
                var previousParentId = block.ParentId;

                // Get current block order
                var allBlocks = _dbService.Database.Blocks.GetNotebookBlocks(notebookId).ToList();
                // orderedBlocks only supplies the reported newPosition and the last block for
                // "end"; the relinking below works on allBlocks.
                var orderedBlocks = GetOrderedBlocks(allBlocks);
                // This is the outside id the chain head points at, used as the new parent when the
                // block moves to the front.
                var startBlockId = FindStartBlockId(notebookId, allBlocks);

                // Determine new parent based on position
                Guid newParentId;
                int newPosition;

                // position is matched case-insensitively against "start" and "end"; any other
                // text, or null, falls through to insertAfterBlockId.
                if (position?.ToLower() == "start")
                {
                    newParentId = startBlockId;
                    newPosition = 0;
                }
                else if (position?.ToLower() == "end")
                {
                    // Find the last block
                    var lastBlock = orderedBlocks.Where(b => b.BlockId != blockId).LastOrDefault();
                    // The last block other than the moved one becomes the parent; if the moved
                    // block is the only block, it points to the start id instead.
                    newParentId = lastBlock?.BlockId ?? startBlockId;
                    // Example: with four blocks in order, the reported position is 3.
                    newPosition = orderedBlocks.Count - 1;
                }
                else if (insertAfterBlockId.HasValue)
                {
                    // Asking to insert a block after itself resolves to its current parent, which
                    // the ParentId check below treats as no move.
                    newParentId = insertAfterBlockId.Value == blockId ? block.ParentId : insertAfterBlockId.Value;
                    // The position is one past the parent's index; when the parent is the start
                    // id, FindIndex gives -1 and the position becomes 0.
                    newPosition = orderedBlocks.FindIndex(b => b.BlockId == newParentId) + 1;
                }
                else
                {
                    Log.Warning($"No valid position specified for moving block {blockId}");
                    return null;
                }

                // Check if move is actually needed
                if (block.ParentId == newParentId)
                {
                    // Already in correct position
                    return new valdetor.Studio.Api.Dto.Block.MoveBlockResponse
                    {
                        BlockId = blockId,
                        NotebookId = notebookId,
                        NewParentId = newParentId,
                        PreviousParentId = previousParentId,
                        NewPosition = newPosition
                    };
                }

                // Update the moved block's relationship
                var nextBlockInOldPosition = allBlocks.FirstOrDefault(b => b.ParentId == blockId);
                // Unlink step: the block after the moved one takes the moved block's old parent,
                // closing the gap. Example: in S→A→B→C, moving B makes C's parent A.
                if (nextBlockInOldPosition != null)
                {
                    nextBlockInOldPosition.ParentId = previousParentId;
                    nextBlockInOldPosition.DateModified = DateTime.UtcNow;
                    _dbService.Database.Blocks.Update(nextBlockInOldPosition);
                }

                // Update block that will follow the moved block
                var nextBlockInNewPosition = allBlocks.FirstOrDefault(b => b.ParentId == newParentId && b.BlockId != blockId);
                // Link step: the block currently after newParentId, other than the moved one, now
                // follows the moved block. Continuing the example, moving B to the start sets A's
                // parent to B, giving S→B→A→C.
                if (nextBlockInNewPosition != null)
                {
                    nextBlockInNewPosition.ParentId = blockId;
                    nextBlockInNewPosition.DateModified = DateTime.UtcNow;
                    _dbService.Database.Blocks.Update(nextBlockInNewPosition);
                }

                // Update the moved block's parent
                block.ParentId = newParentId;
                block.DateModified = DateTime.UtcNow;
                block.ModifiedBy = modifiedBy;
                _dbService.Database.Blocks.Update(block);

                Log.Information($"Moved block {blockId} to position {newPosition} in notebook {notebookId}");

                return new valdetor.Studio.Api.Dto.Block.MoveBlockResponse
                {
                    BlockId = blockId,
                    NotebookId = notebookId,
                    NewParentId = newParentId,
                    PreviousParentId = previousParentId,
                    NewPosition = newPosition
                };
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Failed to move block {blockId}");
                return null;
            }
        }

        /// <summary>
        /// Get the current block order for a notebook
        /// </summary>
        public List<BlockOrderItem> GetCurrentBlockOrder(Guid notebookId)
        {
            // Position is the index in the walk order, while ParentId is the stored value; for
            // blocks placed by the creation-date fallback, ParentId need not name the previous
            // item.
            var allBlocks = _dbService.Database.Blocks.GetNotebookBlocks(notebookId).ToList();
            var orderedBlocks = GetOrderedBlocks(allBlocks);

            return orderedBlocks.Select((block, index) => new BlockOrderItem
            {
                BlockId = block.BlockId,
                Position = index,
                ParentId = block.ParentId,
                BlockTitle = block.BlockTitle
            }).ToList();
        }

        #region Private Helper Methods

        /// <summary>
        /// Finds the head as the first block whose ParentId is not the id of any listed block, then
        /// follows the links from it. If every parent is inside the list, as in a cycle, the whole
        /// list is sorted by DateCreated instead. Blocks the walk never reaches, such as a second
        /// block under the same parent or a second head, are appended by DateCreated.
        /// </summary>
        private List<TblBlock> GetOrderedBlocks(List<TblBlock> blocks)
        {
            if (!blocks.Any())
                return new List<TblBlock>();

            var blockIds = blocks.Select(b => b.BlockId).ToHashSet();

            // Find the start block (points to non-existent parent)
            var startBlock = blocks.FirstOrDefault(b => !blockIds.Contains(b.ParentId));

            if (startBlock == null)
            {
                // Fallback: order by creation date
                return blocks.OrderBy(b => b.DateCreated).ToList();
            }

            // Follow the chain
            var orderedList = new List<TblBlock>();
            var current = startBlock;
            var visited = new HashSet<Guid>();

            // visited stops the walk if the links loop back and keeps placed blocks out of the
            // next pick; when two blocks share a parent, only the first one found is followed.
            while (current != null && !visited.Contains(current.BlockId))
            {
                visited.Add(current.BlockId);
                orderedList.Add(current);
                current = blocks.FirstOrDefault(b => b.ParentId == current.BlockId && !visited.Contains(b.BlockId));
            }

            // Add any orphaned blocks ordered by creation date
            var orphaned = blocks.Where(b => !visited.Contains(b.BlockId)).OrderBy(b => b.DateCreated);
            orderedList.AddRange(orphaned);

            return orderedList;
        }

        /// <summary>
        /// Returns the id the head points at, not the head's own id, so a caller can give it to
        /// whichever block becomes first.
        /// </summary>
        private Guid FindStartBlockId(Guid notebookId, List<TblBlock> existingBlocks)
        {
            var blockIds = existingBlocks.Select(b => b.BlockId).ToHashSet();
            var startBlock = existingBlocks.FirstOrDefault(b => !blockIds.Contains(b.ParentId));

            if (startBlock != null)
            {
                return startBlock.ParentId;
            }

            // Fallback: use the parent of the first block in the first sibling notebook
            var notebook = _dbService.Database.Notebooks.Find(notebookId);
            // With no head (an empty list, or every parent inside the notebook), the first other
            // notebook in the same investigation by NotebookOrder is used: the ParentId of the
            // first block its lookup returns. If that also yields nothing, the result is
            // Guid.Empty.
            if (notebook != null)
            {
                var siblingNotebooks = _dbService.Database.Notebooks
                    .GetAll(notebook.InvestigationId)
                    .Where(n => n.NotebookId != notebookId)
                    .OrderBy(n => n.NotebookOrder);

                var lastNotebook = siblingNotebooks.FirstOrDefault();
                if (lastNotebook != null)
                {
                    var lastBlock = _dbService.Database.Blocks.GetNotebookBlocks(lastNotebook.NotebookId).FirstOrDefault();
                    if (lastBlock != null)
                    {
                        return lastBlock.ParentId;
                    }
                }
            }

            // Ultimate fallback: empty GUID
            return Guid.Empty;
        }

        #endregion
    }
}
