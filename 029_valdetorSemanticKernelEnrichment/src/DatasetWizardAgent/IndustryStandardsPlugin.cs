/*
 * Exposes two Semantic Kernel functions that a model can call to get process benchmark text: one
 * returns cost-per-activity tables, the other returns duration and SLA tables for transitions
 * between activities. Each public function passes its process type to a private static builder.
 * The builder lowercases the name, picks one category by substring keyword tests tried in a fixed
 * order, and appends a Markdown report. For each matched category that report holds a heading, a
 * source line, a table and a short list of time figures. Both builders test the same seven keyword
 * groups in the same order, plus a general fallback, so one process name lands in the matching
 * category in both reports. No state is kept between calls, and every result is rebuilt from
 * constant text on each call.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using Microsoft.SemanticKernel;
using System.ComponentModel;

namespace valdetor.SemanticKernel.Enrichment.DatasetWizardAgent
{
    /// <summary>
    /// Holds no fields, so one instance can be registered as a plugin and its functions called in
    /// any order or at the same time. Each call builds its own StringBuilder inside a static
    /// method.
    /// </summary>
    public class IndustryStandardsPlugin
    {
        /// <summary>
        /// The KernelFunction name is what the model sees and calls. The Description attributes on
        /// the method and its parameters form the text the kernel gives the model to decide when
        /// and how to call it. The returned string is the Markdown report built by
        /// GetIndustryBenchmarks.
        /// </summary>
        [KernelFunction("search_industry_standards"), Description("Search for industry standard cost and time benchmarks for a specific process type. Use this to find authoritative data on activity costs.")]
        public Task<string> SearchIndustryStandards(
            [Description("The process type (e.g., 'Purchase-to-Pay', 'Order-to-Cash', 'ITSM')")] string processType,
            [Description("Optional: specific activity or cost to search for")] string specificQuery = null)
        {
            // The lookup is plain string work with no I/O, so it runs synchronously here and the
            // whole report is finished before any task exists.
            var results = GetIndustryBenchmarks(processType);
            // Task.FromResult wraps the finished string in an already completed task. This meets
            // the Task<string> signature the kernel awaits without scheduling extra work.
            return Task.FromResult(results);
        }

        /// <summary>
        /// Companion to search_industry_standards with the same category selection. Its text comes
        /// from GetPerformanceBenchmarks and gives durations between consecutive activities instead
        /// of costs.
        /// </summary>
        [KernelFunction("search_performance_benchmarks"), Description("Search for industry standard timing/SLA benchmarks for activity transitions. Use this to find authoritative data on expected durations between activities.")]
        public Task<string> SearchPerformanceBenchmarks(
            [Description("The process type (e.g., 'Purchase-to-Pay', 'Order-to-Cash', 'ITSM')")] string processType,
            [Description("Optional: specific transition to search for (e.g., 'order to shipment')")] string specificTransition = null)
        {
            // Same synchronous pattern as the cost function: the report is built first, then
            // returned as a completed task.
            var results = GetPerformanceBenchmarks(processType);
            return Task.FromResult(results);
        }

        /// <summary>
        /// Builds the cost report: a level-two heading with the caller's processType, then exactly
        /// one category section chosen by the first matching keyword branch. For example,
        /// "Procure-to-Pay" contains "procure" and gets the P2P table, and "Order Management"
        /// contains "order" and gets the O2C table. An empty name or "Manufacturing" matches
        /// nothing and gets the general guidelines. Ranges are plain text such as "$8-15", not
        /// numbers, so a caller that needs values has to parse them.
        /// </summary>
        private static string GetIndustryBenchmarks(string processType)
        {
            // A fresh builder per call keeps concurrent invocations independent, and nothing is
            // cached between calls.
            var sb = new StringBuilder();
            // processType is inserted before it is lowercased, so the heading keeps the caller's
            // casing. A null value interpolates as empty here, then fails with
            // NullReferenceException on the ToLowerInvariant call below.
            sb.AppendLine($"## Industry Standard Cost Benchmarks for {processType}");
            sb.AppendLine();

            // Detect process type and return relevant benchmarks
            var processTypeLower = processType.ToLowerInvariant();

            // Matching lowercases with the invariant culture and uses ordinal Contains, so "P2P",
            // "p2p" and "Purchase-to-Pay" all hit this branch whatever the machine's culture.
            // Every keyword must therefore be written in lowercase. Branch order decides names
            // that carry keywords from several groups: "Purchase Order Approval" contains both
            // "purchase" and "order" and lands here because this test runs first.
            if (processTypeLower.Contains("purchase") || processTypeLower.Contains("p2p") || processTypeLower.Contains("procure"))
            {
                // Each matched category writes the same shape: a level-three heading, a source
                // line, a three-column table of activity, median cost and best-in-class cost, then
                // a bold time-benchmark list.
                sb.AppendLine("### Purchase-to-Pay (P2P) Industry Benchmarks");
                // The source line is literal text handed to the model. The figures below are
                // constants in this code, not fetched at run time.
                sb.AppendLine("Source: APQC, Hackett Group benchmarking studies");
                sb.AppendLine();
                // The header and separator rows must keep the same column count as every data row,
                // or Markdown renderers will not draw the table.
                sb.AppendLine("| Activity | Industry Median Cost | Best-in-Class |");
                sb.AppendLine("|----------|---------------------|---------------|");
                sb.AppendLine("| Purchase requisition creation | $8-15 | $3-5 |");
                sb.AppendLine("| Purchase order creation | $15-30 | $5-10 |");
                sb.AppendLine("| Supplier selection/sourcing | $50-100 | $25-40 |");
                sb.AppendLine("| Goods receipt processing | $5-12 | $2-5 |");
                sb.AppendLine("| Invoice receipt & validation | $8-15 | $2-5 |");
                sb.AppendLine("| 3-way match (PO/Receipt/Invoice) | $10-20 | $3-8 |");
                sb.AppendLine("| Invoice approval | $15-35 | $5-15 |");
                sb.AppendLine("| Payment processing | $3-8 | $1-3 |");
                sb.AppendLine("| Exception handling | $25-50 | $10-20 |");
                // The blank line ends the table, so the bold line that follows is not read as
                // another row.
                sb.AppendLine();
                // Time figures in the cost report are whole-cycle spans. Per-transition durations
                // live in the performance report.
                sb.AppendLine("**Time Benchmarks:**");
                sb.AppendLine("- Requisition to PO: 1-3 days (best: same day)");
                sb.AppendLine("- Invoice processing cycle: 5-15 days (best: 2-3 days)");
                sb.AppendLine("- Total P2P cycle: 30-60 days (best: 15-20 days)");
            }
            else if (processTypeLower.Contains("order") || processTypeLower.Contains("o2c") || processTypeLower.Contains("cash") || processTypeLower.Contains("sales"))
            {
                // Reached only when no procurement keyword matched. "cash" and "sales" also route
                // here, so "Sales Order" and "Cash Application" both get this table. Because
                // "order" is tested before "service", "Service Order" lands here rather than in
                // the IT service branch.
                sb.AppendLine("### Order-to-Cash (O2C) Industry Benchmarks");
                sb.AppendLine("Source: APQC, Gartner research");
                sb.AppendLine();
                sb.AppendLine("| Activity | Industry Median Cost | Best-in-Class |");
                sb.AppendLine("|----------|---------------------|---------------|");
                sb.AppendLine("| Order entry/capture | $5-15 | $2-5 |");
                sb.AppendLine("| Credit check/approval | $10-25 | $3-8 |");
                sb.AppendLine("| Order validation | $5-12 | $2-5 |");
                sb.AppendLine("| Inventory allocation | $3-8 | $1-3 |");
                sb.AppendLine("| Pick/pack/ship | $15-40 | $8-15 |");
                sb.AppendLine("| Invoice generation | $3-10 | $1-3 |");
                sb.AppendLine("| Collections/dunning | $15-35 | $5-15 |");
                sb.AppendLine("| Cash application | $5-15 | $2-5 |");
                sb.AppendLine("| Dispute resolution | $30-75 | $15-30 |");
                sb.AppendLine();
                sb.AppendLine("**Time Benchmarks:**");
                sb.AppendLine("- Order to ship: 1-5 days (best: same day)");
                sb.AppendLine("- Invoice to payment: 30-60 days (best: 15-25 days)");
                sb.AppendLine("- DSO (Days Sales Outstanding): 40-60 days (best: 25-35 days)");
            }
            else if (processTypeLower.Contains("itsm") || processTypeLower.Contains("incident") || processTypeLower.Contains("ticket") || processTypeLower.Contains("service"))
            {
                // Reached when neither procurement nor order keywords appear. "service" is a broad
                // keyword, so "Customer Service" or "Field Service" get this IT service table
                // unless an earlier keyword is also present.
                sb.AppendLine("### IT Service Management (ITSM) Industry Benchmarks");
                sb.AppendLine("Source: HDI, ServiceNow benchmarking, ITIL standards");
                sb.AppendLine();
                sb.AppendLine("| Activity | Industry Median Cost | Best-in-Class |");
                sb.AppendLine("|----------|---------------------|---------------|");
                sb.AppendLine("| Ticket creation (self-service) | $2-5 | $1-2 |");
                sb.AppendLine("| Ticket creation (agent-assisted) | $8-15 | $5-8 |");
                sb.AppendLine("| Initial triage/categorization | $5-12 | $2-5 |");
                sb.AppendLine("| Level 1 resolution | $15-25 | $8-15 |");
                sb.AppendLine("| Level 2 escalation | $35-60 | $20-35 |");
                sb.AppendLine("| Level 3 specialist work | $75-150 | $50-75 |");
                sb.AppendLine("| Problem investigation | $50-100 | $30-50 |");
                sb.AppendLine("| Change implementation | $40-80 | $25-40 |");
                sb.AppendLine("| User verification/closure | $3-8 | $1-3 |");
                sb.AppendLine();
                sb.AppendLine("**Time Benchmarks:**");
                sb.AppendLine("- First response: 15-60 min (best: <15 min)");
                sb.AppendLine("- L1 resolution: 2-8 hours (best: <1 hour)");
                sb.AppendLine("- Mean time to resolve (MTTR): 8-24 hours (best: <4 hours)");
            }
            else if (processTypeLower.Contains("healthcare") || processTypeLower.Contains("patient") || processTypeLower.Contains("clinical") || processTypeLower.Contains("hospital"))
            {
                // Tested before the claims branch, so "Patient Insurance Claims" gets the
                // healthcare table even though it also contains "claim" and "insurance".
                sb.AppendLine("### Healthcare Process Industry Benchmarks");
                sb.AppendLine("Source: HFMA, MGMA benchmarking data");
                sb.AppendLine();
                sb.AppendLine("| Activity | Industry Median Cost | Best-in-Class |");
                sb.AppendLine("|----------|---------------------|---------------|");
                sb.AppendLine("| Patient registration | $15-30 | $8-15 |");
                sb.AppendLine("| Insurance verification | $10-25 | $5-10 |");
                sb.AppendLine("| Clinical intake/triage | $25-50 | $15-25 |");
                sb.AppendLine("| Physician consultation | $75-200 | $50-100 |");
                sb.AppendLine("| Diagnostic testing | $30-80 | $20-40 |");
                sb.AppendLine("| Treatment administration | $50-150 | $30-75 |");
                sb.AppendLine("| Clinical documentation | $20-45 | $10-25 |");
                sb.AppendLine("| Discharge processing | $15-35 | $8-18 |");
                sb.AppendLine("| Billing/coding | $12-30 | $5-15 |");
                sb.AppendLine("| Claims submission | $8-20 | $3-8 |");
                sb.AppendLine();
                sb.AppendLine("**Time Benchmarks:**");
                sb.AppendLine("- Registration to triage: 5-15 min (best: <5 min)");
                sb.AppendLine("- Door-to-doctor: 30-90 min (best: <20 min)");
                sb.AppendLine("- Total ED visit: 2-6 hours (best: <2 hours)");
            }
            else if (processTypeLower.Contains("claim") || processTypeLower.Contains("insurance"))
            {
                // Only names without any earlier keyword reach here, with "claim" or "insurance"
                // as the triggers.
                sb.AppendLine("### Claims Processing Industry Benchmarks");
                sb.AppendLine("Source: Insurance industry benchmarking studies");
                sb.AppendLine();
                sb.AppendLine("| Activity | Industry Median Cost | Best-in-Class |");
                sb.AppendLine("|----------|---------------------|---------------|");
                sb.AppendLine("| Claim intake/FNOL | $10-25 | $5-10 |");
                sb.AppendLine("| Initial review/triage | $15-35 | $8-15 |");
                sb.AppendLine("| Coverage verification | $8-20 | $3-8 |");
                sb.AppendLine("| Investigation/adjustment | $50-150 | $30-60 |");
                sb.AppendLine("| Damage assessment | $40-100 | $25-50 |");
                sb.AppendLine("| Settlement negotiation | $30-75 | $15-35 |");
                sb.AppendLine("| Payment processing | $5-15 | $2-5 |");
                sb.AppendLine("| Claim closure | $5-12 | $2-5 |");
                sb.AppendLine();
                sb.AppendLine("**Time Benchmarks:**");
                sb.AppendLine("- FNOL to assignment: 1-3 days (best: same day)");
                sb.AppendLine("- Total claim cycle: 15-45 days (best: 7-15 days)");
            }
            else if (processTypeLower.Contains("loan") || processTypeLower.Contains("mortgage") || processTypeLower.Contains("credit"))
            {
                // "credit" sends "Credit Application" here. A name like "Credit Service Request"
                // contains "service" and is taken by the IT service branch first.
                sb.AppendLine("### Loan Processing Industry Benchmarks");
                sb.AppendLine("Source: MBA, financial services benchmarking");
                sb.AppendLine();
                sb.AppendLine("| Activity | Industry Median Cost | Best-in-Class |");
                sb.AppendLine("|----------|---------------------|---------------|");
                sb.AppendLine("| Application intake | $15-35 | $8-15 |");
                sb.AppendLine("| Document collection | $25-50 | $10-25 |");
                sb.AppendLine("| Credit check/scoring | $10-25 | $5-10 |");
                sb.AppendLine("| Income verification | $20-45 | $10-20 |");
                sb.AppendLine("| Property appraisal | $50-150 | $30-60 |");
                sb.AppendLine("| Underwriting review | $75-200 | $40-80 |");
                sb.AppendLine("| Approval/conditions | $25-60 | $15-30 |");
                sb.AppendLine("| Closing/funding | $40-100 | $25-50 |");
                sb.AppendLine();
                sb.AppendLine("**Time Benchmarks:**");
                sb.AppendLine("- Application to decision: 3-10 days (best: 1-2 days)");
                sb.AppendLine("- Total origination: 30-60 days (best: 15-25 days)");
            }
            else if (processTypeLower.Contains("hr") || processTypeLower.Contains("onboard") || processTypeLower.Contains("recruit") || processTypeLower.Contains("hiring"))
            {
                // "hr" is a two-letter substring test, so it also matches inside longer words such
                // as "through" or "three". Any name with those letters that passed every earlier
                // branch gets this table.
                sb.AppendLine("### HR/Onboarding Process Industry Benchmarks");
                sb.AppendLine("Source: SHRM benchmarking data");
                sb.AppendLine();
                sb.AppendLine("| Activity | Industry Median Cost | Best-in-Class |");
                sb.AppendLine("|----------|---------------------|---------------|");
                sb.AppendLine("| Job requisition creation | $10-25 | $5-10 |");
                sb.AppendLine("| Job posting/advertising | $15-40 | $8-20 |");
                sb.AppendLine("| Resume screening | $5-15 | $2-5 |");
                sb.AppendLine("| Phone screening | $15-30 | $8-15 |");
                sb.AppendLine("| Interview scheduling | $8-20 | $3-8 |");
                sb.AppendLine("| In-person interview | $50-150 | $30-60 |");
                sb.AppendLine("| Background check | $25-75 | $15-35 |");
                sb.AppendLine("| Offer generation | $15-35 | $8-15 |");
                sb.AppendLine("| New hire paperwork | $20-45 | $10-20 |");
                sb.AppendLine("| IT provisioning | $30-60 | $15-30 |");
                sb.AppendLine("| Training enrollment | $15-35 | $8-15 |");
                sb.AppendLine();
                sb.AppendLine("**Time Benchmarks:**");
                sb.AppendLine("- Time to fill: 30-60 days (best: 20-30 days)");
                sb.AppendLine("- Onboarding completion: 5-15 days (best: 3-5 days)");
            }
            else
            {
                // Fallback for every name that matched no keyword, including an empty string, and
                // it has no source line. Its table lists activity types with a cost range and a
                // time range instead of median and best-in-class costs. Percentage adjustment
                // factors follow the table.
                sb.AppendLine("### General Business Process Cost Guidelines");
                sb.AppendLine();
                sb.AppendLine("No specific industry benchmarks found for this process type.");
                sb.AppendLine("Using general activity-based costing principles:");
                sb.AppendLine();
                sb.AppendLine("| Activity Type | Typical Cost Range | Time Range |");
                sb.AppendLine("|--------------|--------------------| -----------|");
                sb.AppendLine("| Automated/system tasks | $1-5 | 1-5 min |");
                sb.AppendLine("| Simple data entry | $5-15 | 5-15 min |");
                sb.AppendLine("| Standard processing | $10-25 | 10-30 min |");
                sb.AppendLine("| Review/validation | $15-40 | 15-45 min |");
                sb.AppendLine("| Approval (single level) | $20-50 | 15-60 min |");
                sb.AppendLine("| Specialist analysis | $40-100 | 30-120 min |");
                sb.AppendLine("| Management decision | $50-150 | 30-90 min |");
                sb.AppendLine("| External coordination | $25-75 | 30-180 min |");
                sb.AppendLine();
                // The percentages are advisory text for whoever reads the report; nothing here
                // applies them to the table values.
                sb.AppendLine("**Adjustment factors:**");
                sb.AppendLine("- High-frequency activities: reduce by 20-30%");
                sb.AppendLine("- Exception handling: increase by 50-100%");
                sb.AppendLine("- Compliance/audit activities: increase by 25-50%");
            }

            // Exactly one branch has run, so the result is the heading plus a single section,
            // ending with the line break from the last AppendLine.
            return sb.ToString();
        }

        /// <summary>
        /// Builds the transition-timing report with the same keyword groups in the same order as
        /// GetIndustryBenchmarks, so one process name maps to matching categories in both reports.
        /// Changing or reordering keywords in only one of the two methods would let the cost and
        /// timing answers describe different processes. Each row names a transition as "From -&gt;
        /// To" with a median range, a best-in-class value and an SLA target.
        /// </summary>
        private static string GetPerformanceBenchmarks(string processType)
        {
            var sb = new StringBuilder();
            // The heading repeats the caller's processType unchanged, as the cost report does.
            sb.AppendLine($"## Performance Benchmarks for {processType}");
            sb.AppendLine();

            // Lowercasing with the invariant culture keeps matching identical to the cost report,
            // and a null processType throws NullReferenceException here.
            var processTypeLower = processType.ToLowerInvariant();

            // First match wins, exactly as in the cost builder: "Purchase Order" stays in this
            // branch because this test comes before the "order" test.
            if (processTypeLower.Contains("purchase") || processTypeLower.Contains("p2p") || processTypeLower.Contains("procure"))
            {
                // Category sections here end with a "Key Milestones" list instead of bold time
                // benchmarks. The P2P milestones repeat the three time lines of the cost report,
                // so both answers agree.
                sb.AppendLine("### Purchase-to-Pay (P2P) Activity Transition Benchmarks");
                sb.AppendLine("Source: APQC, Hackett Group benchmarking studies");
                sb.AppendLine();
                // Four columns: transition, industry median, best-in-class and SLA target. SLA
                // cells can be text such as "Per contract" or "Net terms" rather than a duration.
                sb.AppendLine("| Transition | Industry Median | Best-in-Class | SLA Target |");
                sb.AppendLine("|------------|-----------------|---------------|------------|");
                sb.AppendLine("| Requisition Creation -> Requisition Approval | 1-3 days | <4 hours | Same day |");
                sb.AppendLine("| Requisition Approval -> PO Creation | 1-2 days | <2 hours | Same day |");
                sb.AppendLine("| PO Creation -> PO Approval | 1-2 days | <4 hours | Same day |");
                sb.AppendLine("| PO Sent -> Goods Receipt | 3-14 days | 2-5 days | Per contract |");
                sb.AppendLine("| Goods Receipt -> Invoice Receipt | 1-5 days | Same day | 2 days |");
                sb.AppendLine("| Invoice Receipt -> Invoice Validation | 2-5 days | <1 day | 3 days |");
                sb.AppendLine("| Invoice Validation -> Invoice Approval | 2-5 days | <1 day | 3 days |");
                sb.AppendLine("| Invoice Approval -> Payment | 1-3 days | Same day | Net terms |");
                sb.AppendLine();
                // A level-three heading rather than bold text, so the milestones show as their own
                // section under the category heading.
                sb.AppendLine("### Key Milestones");
                sb.AppendLine("- Requisition to PO: 1-3 days (best: same day)");
                sb.AppendLine("- Invoice processing cycle: 5-15 days (best: 2-3 days)");
                sb.AppendLine("- Total P2P cycle: 30-60 days (best: 15-20 days)");
            }
            else if (processTypeLower.Contains("order") || processTypeLower.Contains("o2c") || processTypeLower.Contains("cash") || processTypeLower.Contains("sales"))
            {
                // Besides the order-to-ship and DSO lines shared with the cost report, these
                // milestones add order-to-invoice and order-to-cash spans.
                sb.AppendLine("### Order-to-Cash (O2C) Activity Transition Benchmarks");
                sb.AppendLine("Source: APQC, Gartner research");
                sb.AppendLine();
                sb.AppendLine("| Transition | Industry Median | Best-in-Class | SLA Target |");
                sb.AppendLine("|------------|-----------------|---------------|------------|");
                sb.AppendLine("| Order Entry -> Credit Check | 4-8 hours | <2 hours | Same day |");
                sb.AppendLine("| Credit Check -> Order Confirmation | 1-2 days | <4 hours | 24 hours |");
                sb.AppendLine("| Order Confirmation -> Pick/Pack | 1-2 days | <4 hours | 24 hours |");
                sb.AppendLine("| Pick/Pack -> Shipment | 4-8 hours | <2 hours | Same day |");
                sb.AppendLine("| Shipment -> Delivery | 2-7 days | 1-2 days | Per carrier |");
                sb.AppendLine("| Delivery -> Invoice | 1-2 days | Same day | 24 hours |");
                sb.AppendLine("| Invoice -> Payment Received | 30-60 days | 15-25 days | Net terms |");
                sb.AppendLine("| Payment -> Cash Applied | 1-3 days | Same day | 24 hours |");
                sb.AppendLine();
                sb.AppendLine("### Key Milestones");
                sb.AppendLine("- Order to Ship: 1-5 days (best: same day)");
                sb.AppendLine("- Order to Invoice: 3-7 days (best: 2 days)");
                sb.AppendLine("- Order to Cash: 45-75 days (best: 30 days)");
                sb.AppendLine("- DSO (Days Sales Outstanding): 40-60 days (best: 25-35 days)");
            }
            else if (processTypeLower.Contains("itsm") || processTypeLower.Contains("incident") || processTypeLower.Contains("ticket") || processTypeLower.Contains("service"))
            {
                // The milestones repeat the cost report's three time lines and add a first contact
                // resolution rate, which is a percentage rather than a duration.
                sb.AppendLine("### IT Service Management (ITSM) Activity Transition Benchmarks");
                sb.AppendLine("Source: HDI, ServiceNow benchmarking, ITIL standards");
                sb.AppendLine();
                sb.AppendLine("| Transition | Industry Median | Best-in-Class | SLA Target |");
                sb.AppendLine("|------------|-----------------|---------------|------------|");
                sb.AppendLine("| Ticket Created -> First Response | 30-60 min | <15 min | 15-30 min |");
                sb.AppendLine("| First Response -> Triage Complete | 1-2 hours | <30 min | 1 hour |");
                sb.AppendLine("| Triage -> L1 Assignment | 15-30 min | <10 min | 15 min |");
                sb.AppendLine("| L1 Assignment -> L1 Resolution | 2-8 hours | <1 hour | 4 hours |");
                sb.AppendLine("| L1 -> L2 Escalation | 30-60 min | <15 min | 30 min |");
                sb.AppendLine("| L2 Assignment -> L2 Resolution | 8-24 hours | 2-4 hours | 8 hours |");
                sb.AppendLine("| L2 -> L3 Escalation | 1-2 hours | <30 min | 1 hour |");
                sb.AppendLine("| Resolution -> User Verification | 1-4 hours | <1 hour | 2 hours |");
                sb.AppendLine("| Verification -> Closure | 1-24 hours | <2 hours | 4 hours |");
                sb.AppendLine();
                sb.AppendLine("### Key Milestones");
                sb.AppendLine("- First response: 15-60 min (best: <15 min)");
                sb.AppendLine("- L1 resolution: 2-8 hours (best: <1 hour)");
                sb.AppendLine("- MTTR (Mean Time to Resolve): 8-24 hours (best: <4 hours)");
                sb.AppendLine("- First Contact Resolution Rate: 60-70% (best: >80%)");
            }
            else if (processTypeLower.Contains("healthcare") || processTypeLower.Contains("patient") || processTypeLower.Contains("clinical") || processTypeLower.Contains("hospital"))
            {
                // Durations are in minutes because the transitions follow a single visit from
                // arrival to discharge. The last milestone is a rate, not a time.
                sb.AppendLine("### Healthcare Process Activity Transition Benchmarks");
                sb.AppendLine("Source: HFMA, MGMA, CMS benchmarking data");
                sb.AppendLine();
                sb.AppendLine("| Transition | Industry Median | Best-in-Class | SLA Target |");
                sb.AppendLine("|------------|-----------------|---------------|------------|");
                sb.AppendLine("| Arrival -> Registration | 5-15 min | <5 min | 10 min |");
                sb.AppendLine("| Registration -> Triage | 10-20 min | <5 min | 15 min |");
                sb.AppendLine("| Triage -> Room Assignment | 15-45 min | <10 min | 20 min |");
                sb.AppendLine("| Room Assignment -> Physician Exam | 30-90 min | <20 min | 30 min |");
                sb.AppendLine("| Physician Exam -> Diagnostic Order | 5-15 min | <5 min | 10 min |");
                sb.AppendLine("| Diagnostic Order -> Results | 30-120 min | <30 min | 60 min |");
                sb.AppendLine("| Results -> Treatment Decision | 15-45 min | <15 min | 30 min |");
                sb.AppendLine("| Treatment -> Discharge Ready | 60-180 min | <60 min | 90 min |");
                sb.AppendLine("| Discharge Ready -> Discharge | 30-90 min | <20 min | 30 min |");
                sb.AppendLine();
                sb.AppendLine("### Key Milestones");
                sb.AppendLine("- Door-to-doctor: 30-90 min (best: <20 min)");
                sb.AppendLine("- Total ED visit: 2-6 hours (best: <2 hours)");
                sb.AppendLine("- Left Without Being Seen (LWBS): <2% (best: <1%)");
            }
            else if (processTypeLower.Contains("claim") || processTypeLower.Contains("insurance"))
            {
                // The table follows one claim from first notice to closure, with both hour-scale
                // and day-scale durations.
                sb.AppendLine("### Claims Processing Activity Transition Benchmarks");
                sb.AppendLine("Source: Insurance industry benchmarking studies");
                sb.AppendLine();
                sb.AppendLine("| Transition | Industry Median | Best-in-Class | SLA Target |");
                sb.AppendLine("|------------|-----------------|---------------|------------|");
                sb.AppendLine("| FNOL -> Claim Assignment | 1-4 hours | <1 hour | 2 hours |");
                sb.AppendLine("| Assignment -> Initial Contact | 1-2 days | <4 hours | 24 hours |");
                sb.AppendLine("| Initial Contact -> Coverage Verification | 1-3 days | <1 day | 2 days |");
                sb.AppendLine("| Coverage Verification -> Investigation Start | 1-2 days | <1 day | 24 hours |");
                sb.AppendLine("| Investigation -> Assessment Complete | 3-10 days | 2-3 days | 7 days |");
                sb.AppendLine("| Assessment -> Settlement Offer | 2-5 days | <1 day | 3 days |");
                sb.AppendLine("| Settlement Agreed -> Payment | 3-7 days | 1-2 days | 5 days |");
                sb.AppendLine("| Payment -> Claim Closure | 1-3 days | Same day | 2 days |");
                sb.AppendLine();
                sb.AppendLine("### Key Milestones");
                sb.AppendLine("- FNOL to assignment: 1-4 hours (best: <1 hour)");
                sb.AppendLine("- FNOL to first payment: 10-25 days (best: 5-10 days)");
                sb.AppendLine("- Total claim cycle: 15-45 days (best: 7-15 days)");
            }
            else if (processTypeLower.Contains("loan") || processTypeLower.Contains("mortgage") || processTypeLower.Contains("credit"))
            {
                // Nine transitions from application to funding. The milestones add a
                // decision-to-closing span between the two lines shared with the cost report.
                sb.AppendLine("### Loan Processing Activity Transition Benchmarks");
                sb.AppendLine("Source: MBA, financial services benchmarking");
                sb.AppendLine();
                sb.AppendLine("| Transition | Industry Median | Best-in-Class | SLA Target |");
                sb.AppendLine("|------------|-----------------|---------------|------------|");
                sb.AppendLine("| Application Received -> Initial Review | 1-2 days | <4 hours | 24 hours |");
                sb.AppendLine("| Initial Review -> Document Request | 1-2 days | Same day | 24 hours |");
                sb.AppendLine("| Documents Received -> Verification | 2-5 days | 1-2 days | 3 days |");
                sb.AppendLine("| Verification -> Credit Decision | 1-3 days | <1 day | 2 days |");
                sb.AppendLine("| Credit Approved -> Underwriting | 2-5 days | 1-2 days | 3 days |");
                sb.AppendLine("| Underwriting -> Conditional Approval | 3-7 days | 1-2 days | 5 days |");
                sb.AppendLine("| Conditions Met -> Final Approval | 2-5 days | 1-2 days | 3 days |");
                sb.AppendLine("| Final Approval -> Closing | 3-7 days | 1-3 days | 5 days |");
                sb.AppendLine("| Closing -> Funding | 1-3 days | Same day | 2 days |");
                sb.AppendLine();
                sb.AppendLine("### Key Milestones");
                sb.AppendLine("- Application to decision: 3-10 days (best: 1-2 days)");
                sb.AppendLine("- Decision to closing: 15-30 days (best: 7-14 days)");
                sb.AppendLine("- Total origination: 30-60 days (best: 15-25 days)");
            }
            else if (processTypeLower.Contains("hr") || processTypeLower.Contains("onboard") || processTypeLower.Contains("recruit") || processTypeLower.Contains("hiring"))
            {
                // Ten transitions, the longest table in this method, running from requisition to
                // finished onboarding. The milestones add time to productivity.
                sb.AppendLine("### HR/Onboarding Activity Transition Benchmarks");
                sb.AppendLine("Source: SHRM benchmarking data");
                sb.AppendLine();
                sb.AppendLine("| Transition | Industry Median | Best-in-Class | SLA Target |");
                sb.AppendLine("|------------|-----------------|---------------|------------|");
                sb.AppendLine("| Requisition Created -> Requisition Approved | 2-5 days | 1-2 days | 3 days |");
                sb.AppendLine("| Approved -> Job Posted | 1-3 days | Same day | 2 days |");
                sb.AppendLine("| Application Received -> Resume Screen | 2-5 days | 1-2 days | 3 days |");
                sb.AppendLine("| Screen -> Phone Interview | 3-7 days | 2-3 days | 5 days |");
                sb.AppendLine("| Phone Interview -> Onsite Interview | 5-10 days | 3-5 days | 7 days |");
                sb.AppendLine("| Interview -> Hiring Decision | 3-7 days | 1-2 days | 5 days |");
                sb.AppendLine("| Decision -> Offer Extended | 1-3 days | Same day | 2 days |");
                sb.AppendLine("| Offer Accepted -> Background Check | 1-2 days | Same day | 2 days |");
                sb.AppendLine("| Background Complete -> Start Date | 7-14 days | 3-7 days | 10 days |");
                sb.AppendLine("| Start Date -> Onboarding Complete | 5-15 days | 3-5 days | 10 days |");
                sb.AppendLine();
                sb.AppendLine("### Key Milestones");
                sb.AppendLine("- Time to fill: 30-60 days (best: 20-30 days)");
                sb.AppendLine("- Time to productivity: 30-90 days (best: 30-45 days)");
                sb.AppendLine("- Onboarding completion: 5-15 days (best: 3-5 days)");
            }
            else
            {
                // Reached by an empty name or any name without a listed keyword. Instead of named
                // transitions it classifies transitions by kind, from system handoffs to physical
                // fulfillment. It closes with general principles rather than milestones, so a
                // caller can still match its own transitions to a row.
                sb.AppendLine("### General Business Process Performance Guidelines");
                sb.AppendLine();
                sb.AppendLine("No specific industry benchmarks found for this process type.");
                sb.AppendLine("Using general activity duration principles:");
                sb.AppendLine();
                sb.AppendLine("| Transition Type | Typical Duration | Best Practice | SLA Guidance |");
                sb.AppendLine("|-----------------|------------------|---------------|--------------|");
                sb.AppendLine("| System-to-system handoff | <1 min | Immediate | Real-time |");
                sb.AppendLine("| Auto-approval (rules-based) | 1-5 min | <1 min | 5 min |");
                sb.AppendLine("| Simple review/approval | 4-8 hours | <2 hours | Same day |");
                sb.AppendLine("| Complex review/approval | 1-3 days | <1 day | 2 days |");
                sb.AppendLine("| Multi-level approval | 2-5 days | 1-2 days | 3 days |");
                sb.AppendLine("| External party response | 3-7 days | 1-2 days | Per SLA |");
                sb.AppendLine("| Investigation/analysis | 1-5 days | <1 day | 3 days |");
                sb.AppendLine("| Physical fulfillment | 1-5 days | Same day | Per service |");
                sb.AppendLine();
                // Same heading level as the category milestone sections, so every report ends with
                // a level-three list.
                sb.AppendLine("### General Principles");
                sb.AppendLine("- Automated steps should complete in seconds to minutes");
                sb.AppendLine("- Manual reviews: target same-day completion");
                sb.AppendLine("- Approvals: minimize wait time with parallel processing");
                sb.AppendLine("- External dependencies: set clear expectations and follow up");
            }

            // One heading and one section per call, returned as a single string for the kernel to
            // pass back to the model.
            return sb.ToString();
        }
    }
}
