using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using valdetor.DatabaseRepository.Models;
using Serilog;

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
	public class EnrichmentBlockRepository : RepositoryPermissioned<TblEnrichmentBlock>
	{
		public const int TypeEnrichmentBlock = 8;

		public EnrichmentBlockRepository(ValdetorContext context, PermissionProfile permissions) : base(context, permissions)
		{
		}

		public TblEnrichmentBlock[] GetBlocksInOrder(Guid enrichmentNotebookId)
		{
			// The ordering runs in memory after AsEnumerable, so it happens client-side rather
			// than in SQL.
			return Context.TblEnrichmentBlocks.Where(p => p.EnrichmentNotebookId == enrichmentNotebookId).AsEnumerable().OrderBy(p => p.BlockOrder).ToArray();
		}

		public TblEnrichmentBlock Get(Guid enrichmentNotebookBlockId)
		{
			return Context.TblEnrichmentBlocks.FirstOrDefault(p => p.EnrichmentBlockId == enrichmentNotebookBlockId);
		}

		public TblEnrichmentBlock Add(TblEnrichmentBlock tblBlock)
		{
			try
			{
				// DateCreated is stamped in UTC here, which overrides any value the caller set.
				tblBlock.DateCreated = DateTime.UtcNow;
				// The searchable column is always derived from the settings document.
				tblBlock.MlTrainingState = MlTrainingStateJson.Extract(tblBlock.OperatorSettings);

				Context.TblEnrichmentBlocks.Add(tblBlock);
				Context.SaveChanges();
				
				return tblBlock;
			}
			catch (Exception e)
			{
				Log.Error(e, $"{GetType().Name}::{System.Reflection.MethodBase.GetCurrentMethod()}");
				throw;
			}
		}

		public bool Remove(Guid blockId)
		{
			var block = Get(blockId);
			if (block != null)
			{
				Context.TblEnrichmentBlocks.Remove(block);
				Context.SaveChanges();
				return true;
			}

			return false;
		}

		public void Update(TblEnrichmentBlock block)
		{
			// The searchable column is always derived from the settings document on save.
			block.MlTrainingState = MlTrainingStateJson.Extract(block.OperatorSettings);
			// Update marks every column as modified, so all values on the passed entity are
			// written.
			Context.TblEnrichmentBlocks.Update(block);
			Context.SaveChanges();
		}

		public TblEnrichmentBlock CopyBlock(Guid sourceEnrichmentBlockId, Guid enrichmentNotebookId, Guid? createdBy)
		{
			var tblSourceEnrichmentBlock = Get(sourceEnrichmentBlockId);
			if (tblSourceEnrichmentBlock == null)
				throw new ArgumentException("Source block is not found");
			return CopyBlock(tblSourceEnrichmentBlock, enrichmentNotebookId, createdBy);
		}

		internal TblEnrichmentBlock CopyBlock(TblEnrichmentBlock tblSourceEnrichmentBlock, Guid enrichmentNotebookId, Guid? createdBy)
		{
			// The order is computed before the insert, so two concurrent copies into one notebook
			// can get the same order.
			var blockOrder = GenerateNewOrderAtEnd(enrichmentNotebookId);
			var tblTargetEnrichmentBlock = new TblEnrichmentBlock
			{
				EnrichmentBlockId = Guid.NewGuid(),
				EnrichmentNotebookId = enrichmentNotebookId,
				BlockOrder = blockOrder,
				OperatorName = tblSourceEnrichmentBlock.OperatorName,
				Title = tblSourceEnrichmentBlock.Title,
				Description = tblSourceEnrichmentBlock.Description,
				OperatorType = tblSourceEnrichmentBlock.OperatorType,
				GroupName = tblSourceEnrichmentBlock.GroupName,
				OperatorSettings = tblSourceEnrichmentBlock.OperatorSettings,
				CreatedBy = createdBy,
				Version = tblSourceEnrichmentBlock.Version,
				CopiedFromId = tblSourceEnrichmentBlock.EnrichmentBlockId,
			};

			Add(tblTargetEnrichmentBlock);

			return tblTargetEnrichmentBlock;
		}
		
		public bool SetDisabled(Guid blockId, bool isDisabled, Guid? modifiedBy)
		{
			var block = Get(blockId);
			if (block == null)
				return false;

			block.IsDisabled = isDisabled;
			block.DateModified = DateTime.UtcNow;
			block.ModifiedBy = modifiedBy;

			// Update re-derives MlTrainingState from the current settings as part of this save.
			Update(block);
			return true;
		}

		/// <summary>
		/// Gets a block by ID without tracking. Use this when you need a fresh read
		/// that isn't affected by EF Core's identity map caching.
		/// </summary>
		public TblEnrichmentBlock GetFresh(Guid enrichmentBlockId)
		{
			return Context.TblEnrichmentBlocks
				.AsNoTracking()
				.FirstOrDefault(p => p.EnrichmentBlockId == enrichmentBlockId);
		}

		/// <summary>
		/// Returns all blocks of the given operator type, regardless of training state.
		/// </summary>
		public TblEnrichmentBlock[] GetBlocksByOperatorName(string operatorName)
		{
			return Context.TblEnrichmentBlocks
				.AsNoTracking()
				.Where(p => p.OperatorName == operatorName)
				.ToArray();
		}

		/// <summary>
		/// Returns blocks of the given operator name whose <c>MlTrainingState</c>
		/// is one of the supplied states.
		/// </summary>
		/// <param name="operatorName">The operator type name.</param>
		/// <param name="trainingStates">One or more training state values.</param>
		public TblEnrichmentBlock[] GetBlocksByTrainingStates(string operatorName, IReadOnlyCollection<string> trainingStates)
		{
			ArgumentException.ThrowIfNullOrWhiteSpace(operatorName, nameof(operatorName));
			ArgumentNullException.ThrowIfNull(trainingStates, nameof(trainingStates));

			return Context.TblEnrichmentBlocks
				.AsNoTracking()
				.Where(p => p.OperatorName == operatorName
					&& p.MlTrainingState != null
					&& trainingStates.Contains(p.MlTrainingState))
				.ToArray();
		}

		/// <summary>
		/// Read-merge-write an <c>OperatorSettings</c> value while serializing against
		/// every writer of the same operator type.
		/// <para>
		/// <paramref name="selectUpdate"/> receives the blocks of <paramref name="operatorName"/>
		/// (optionally narrowed to <paramref name="trainingStates"/>) and returns the block to
		/// rewrite and its new settings, or <c>null</c> for a no-op. It may run again if the
		/// execution strategy retries the transaction.
		/// </para>
		/// </summary>
		/// <returns>
		/// <c>true</c> if a write was performed and committed; <c>false</c> if
		/// <paramref name="selectUpdate"/> returned no update, or if the transaction lost a
		/// serialization race. All other exceptions propagate.
		/// </returns>
		public bool UpdateOperatorSettingsWithGlobalLock(
			string operatorName,
			Func<IReadOnlyList<TblEnrichmentBlock>, OperatorSettingsUpdate> selectUpdate,
			IReadOnlyCollection<string> trainingStates = null)
		{
			ArgumentException.ThrowIfNullOrWhiteSpace(operatorName, nameof(operatorName));
			ArgumentNullException.ThrowIfNull(selectUpdate, nameof(selectUpdate));

			try
			{
				// The callback runs inside the transaction, so allow longer than the default timeout.
				Context.Database.SetCommandTimeout(120);

				var updated = false;
				// The execution strategy may replay this whole lambda, including the selectUpdate
				// callback, so the callback must tolerate running more than once.
				Context.Database.CreateExecutionStrategy().Execute(() =>
				{
					// Reset on every attempt so that a retried execution does not report a write
					// from an earlier, rolled-back attempt.
					updated = false;

					// The isolation level comes from GetSerializingIsolationLevel; on SQL Server
					// this transaction holds the exclusive lock for the rest of the
					// read-merge-write.
					using var transaction = Context.Database.BeginTransaction(GetSerializingIsolationLevel(updated: false));
					if (string.Equals(Context.Database.ProviderName, "Microsoft.EntityFrameworkCore.SqlServer", StringComparison.Ordinal))
					{
						// Only the SQL Server provider takes the shared settings lock here; that
						// path then continues to the read-merge-write block below under the same
						// transaction.
						GlobalSettingsLock.AcquireExclusive(Context);
					}
					else
					{
						transaction.Commit();
						using var serializableTransaction = Context.Database.BeginTransaction(GetSerializingIsolationLevel(updated: true));

						// The blocks are read without tracking, so the callback sees database
						// values rather than entities cached in this context.
						var blocks = GetBlocksByOperatorName(operatorName);
						if (trainingStates != null)
							blocks = blocks.Where(p => p.MlTrainingState != null && trainingStates.Contains(p.MlTrainingState)).ToArray();

						var change = selectUpdate(blocks);
						// A null update or null NewSettings is a no-op; the transaction is still
						// committed so the method returns false without an exception.
						if (change?.NewSettings == null)
						{
							serializableTransaction.Commit();
							return;
						}

						// This re-reads the block with tracking so that SaveChanges writes the
						// merged settings onto it.
						var tblBlock = Context.TblEnrichmentBlocks.FirstOrDefault(p => p.EnrichmentBlockId == change.BlockId);
						if (tblBlock != null)
							Context.Entry(tblBlock).Reload();
						// If the chosen block has been deleted in the meantime, nothing is written
						// and the result is false.
						if (tblBlock == null)
						{
							serializableTransaction.Commit();
							return;
						}

						// CAS guard: refuse to clobber a concurrent writer
						if (change.ExpectedSettings != null && tblBlock.OperatorSettings != change.ExpectedSettings)
						{
							Log.Warning($"UpdateOperatorSettingsWithGlobalLock CAS miss for block {change.BlockId} ({operatorName}); no update performed");
							serializableTransaction.Commit();
							return;
						}

						tblBlock.OperatorSettings = change.NewSettings;
						// The training state column is re-derived from the new settings so that
						// the two stay consistent, as Add and Update keep them.
						tblBlock.MlTrainingState = MlTrainingStateJson.Extract(change.NewSettings);
						Context.SaveChanges();
						serializableTransaction.Commit();
						// This is set only after commit, so a failure during SaveChanges or Commit
						// leaves the result false or surfaces an exception.
						updated = true;
						return;
					}

					{
						// The SQL Server path reaches this block with the settings lock held by
						// the open transaction.
						var blocks = GetBlocksByOperatorName(operatorName);
						if (trainingStates != null)
							blocks = blocks.Where(p => p.MlTrainingState != null && trainingStates.Contains(p.MlTrainingState)).ToArray();

						var change = selectUpdate(blocks);
						if (change?.NewSettings == null)
						{
							transaction.Commit();
							return;
						}

						var tblBlock = Context.TblEnrichmentBlocks.FirstOrDefault(p => p.EnrichmentBlockId == change.BlockId);
						if (tblBlock != null)
							Context.Entry(tblBlock).Reload();
						if (tblBlock == null)
						{
							transaction.Commit();
							return;
						}

						// CAS guard: refuse to write if the settings the callback was derived from
						// are no longer what is stored.
						if (change.ExpectedSettings != null && tblBlock.OperatorSettings != change.ExpectedSettings)
						{
							Log.Warning($"UpdateOperatorSettingsWithGlobalLock CAS miss for block {change.BlockId} ({operatorName}); no update performed");
							transaction.Commit();
							return;
						}

						tblBlock.OperatorSettings = change.NewSettings;
						tblBlock.MlTrainingState = MlTrainingStateJson.Extract(change.NewSettings);
						Context.SaveChanges();
						transaction.Commit();
						updated = true;
					}
				});
				// The result reflects only the last attempt run by the execution strategy.
				return updated;
			}
			catch (Exception exception) when (IsSerializationConflict(exception))
			{
				// A deadlock or provider lock conflict: the other writer wins, this one backs off.
				Log.Information($"UpdateOperatorSettingsWithGlobalLock lost a concurrent serialization race for operator '{operatorName}'");
				// The losing writer backs off with false, so the caller cannot tell this case from
				// a no-op callback.
				return false;
			}
			catch (Exception e)
			{
				Log.Error(e, $"{GetType().Name}::{System.Reflection.MethodBase.GetCurrentMethod()}");
				throw;
			}
		}

		/// <summary>
		/// True iff the exception chain carries a SQL Server deadlock-victim error (1205) or an
		/// SQLite busy / locked error.
		/// </summary>
		private static bool IsSerializationConflict(Exception exception)
		{
			// This walks the whole InnerException chain, because providers and the execution
			// strategy may wrap the original error.
			for (var e = exception; e != null; e = e.InnerException)
			{
				if (e is Microsoft.Data.SqlClient.SqlException sql && sql.Number == 1205)
					return true;
				// SQLite result codes 5 and 6 are SQLITE_BUSY and SQLITE_LOCKED.
				if (e is Microsoft.Data.Sqlite.SqliteException lite && (lite.SqliteErrorCode == 5 || lite.SqliteErrorCode == 6))
					return true;
			}
			return false;
		}
		private decimal GenerateNewOrderAtEnd(Guid enrichmentNotebookId)
		{
			// This reads every order value for the notebook; only the largest is used.
			var orderArray = Context.TblEnrichmentBlocks.Where(p => p.EnrichmentNotebookId == enrichmentNotebookId)
				.Select(p => p.BlockOrder).AsEnumerable()
				.OrderBy(p => p).ToArray();

			if (orderArray.Length > 0)
				return orderArray[orderArray.Length - 1] + 10000;

			return 10000;
		}
	
		/// <summary>
		/// The isolation level of the operator-settings transaction. The first transaction only
		/// takes the exclusive lock (read committed is enough, the lock serializes writers); the
		/// one that then reads, merges and writes without such a lock is serializable.
		/// </summary>
		private static System.Data.IsolationLevel GetSerializingIsolationLevel(bool updated)
		{
			return updated ? System.Data.IsolationLevel.Serializable : System.Data.IsolationLevel.ReadCommitted;
		}
}
}
