using System;
using System.Collections.Generic;
using System.Linq;

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
    #region Region move models

    /// <summary>
    /// One kind of figure for a tenant, on one region: where they have an account, what it is held in, and
    /// what the ledger shows. Region and production are figures of this shape.
    /// </summary>
    public sealed record UsageRegionMoveFigures(
        bool HasAccount,
        string Currency,
        int Entries,
        decimal LedgerTotal,
        int Payments,
        int EmailClaims,
        int CostEvents);

    /// <summary>
    /// Cost events on the tenant's production account, dated to before its earliest activity on that
    /// region.
    /// </summary>
    public sealed record UsageRegionMoveEarlierCostEvents(int Count, DateTime? First, DateTime? Last, int Metered);

    /// <summary>
    /// The move questions for one tenant: what it has and owes on the region, what it already has on
    /// production, and what production already records from before its activity on the region began.
    /// </summary>
    public sealed record UsageRegionMoveTenant(
        Guid TenantId,
        string Name,
        UsageRegionMoveFigures Region,
        UsageRegionMoveFigures Production,
        UsageRegionMoveEarlierCostEvents EarlierOnProduction);

    /// <summary>
    /// The read-only answers the move reads before it writes anything: which regional tenants have
    /// production activity already, which have earlier production activity the move would carry over, and
    /// what the regional ledger holds.
    /// </summary>
    public sealed record UsageRegionMovePlan(
        string RegionName,
        string Currency,
        IReadOnlyList<UsageRegionMoveTenant> Tenants,
        IReadOnlyList<Guid> AlreadyOnProduction)
    {
        /// <summary>
        /// The regional tenants with metered cost events on production from before their activity on the
        /// region began.
        /// </summary>
        public IReadOnlyList<Guid> EarlierMetered => Tenants
            .Where(tenant => tenant.EarlierOnProduction.Metered > 0)
            .Select(tenant => tenant.TenantId)
            .ToList();

        /// <summary>
        /// True when at least one regional tenant is in the way, whether because production already has
        /// their account or because production records metered work from before they began on the region.
        /// </summary>
        public bool IsRefused => AlreadyOnProduction.Count > 0 || EarlierMetered.Count > 0;
    }

    /// <summary>
    /// The outcome of the region move, the plan it acted on, and the differences that were found.
    /// </summary>
    public sealed record UsageRegionMoveResult(
        UsageRegionMoveOutcome Outcome,
        UsageRegionMovePlan Plan,
        IReadOnlyList<string> Differences);

    #endregion
}
