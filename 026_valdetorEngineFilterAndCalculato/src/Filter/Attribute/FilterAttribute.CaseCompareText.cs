/*
 * Filters a case view's rows by comparing the text in the ColumnName column with CompareValue or
 * CompareArray, ignoring letter case, using the test that CompareMethod selects. CaseCompareText
 * returns a lazy LINQ query over caseView.Rows, so row values are read only when the caller
 * enumerates the result. Rows whose column value is null are left out of every comparison that
 * uses a supplied value.
 */
using valdetor.Engine.Model.Super;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace valdetor.Engine.FilterAndCalculator.Filter.Attribute
{
    /// <summary>
    /// Class FilterAttribute. This class can not be inherited.
    /// </summary>
    /// <seealso cref="valdetor.Engine.FilterAndCalculator.Filter.IFilter" />
    public sealed partial class FilterAttribute : IFilter
    {
        /// <summary>
        /// Because this is not an iterator method, the null-value and unknown-method exceptions are
        /// thrown as soon as it is called, not later when the returned sequence is enumerated.
        /// </summary>
        private IEnumerable<SuperCaseRow> CaseCompareText(SuperCaseView caseView)
        {
            switch (CompareMethod)
            {
                case CompareMethodEnum.Equal:
                    {
                        if (CompareValue == null)
                        {
                            // A null CompareValue means "no value", so it matches rows whose
                            // column value is null or empty.
                            return caseView.Rows.Where(c => string.IsNullOrEmpty(c.GetValue(ColumnName)));
                        }

                        // Lowercase once outside the lambda so the predicate allocates no per-row strings.
                        var lowerCompare = (CompareValue as string)?.ToLower();

                        // Both sides are lowercased, so "Abc" matches a row holding "ABC"; if
                        // CompareValue is not a string, lowerCompare is null and no row matches.
                        return caseView.Rows
                            .Select(c => new { c, compareValue = c.GetValue(ColumnName) as string })
                            .Where(a => a.compareValue != null && a.compareValue.ToLower() == lowerCompare)
                            .Select(a => a.c);
                    }
                case CompareMethodEnum.NotEqual:
                    {
                        if (CompareValue == null)
                        {
                            // With a null CompareValue, this is the exact complement of the Equal
                            // null case, keeping only rows with a non-empty value.
                            return caseView.Rows.Where(c => !string.IsNullOrEmpty(c.GetValue(ColumnName)));
                        }

                        // Lowercase once outside the lambda so the predicate allocates no per-row strings.
                        var lowerCompare = (CompareValue as string)?.ToLower();

                        // Rows with a null value are excluded here as well as from Equal, so for
                        // the same CompareValue the two results together need not cover every row.
                        return caseView.Rows
                            .Select(c => new { c, compareValue = c.GetValue(ColumnName) as string })
                            .Where(a => a.compareValue != null && a.compareValue.ToLower() != lowerCompare)
                            .Select(a => a.c);
                    }
                case CompareMethodEnum.IsOneOf:
                    // Distinct entries (case-insensitive) — duplicates produce no per-row benefit
                    // and inflate the List.Contains scan. Null entries collapse to "".
                    var uniqueLowerList = (CompareArray as string[])
                        ?.Select(p => p == null ? "" : p.ToLower())
                        .Distinct()
                        .ToList();
                    // The list is built once per call and reused for every row; for example { "A",
                    // "a", null } becomes { "a", "" }, and since null row values are excluded, the
                    // "" entry only matches empty strings.
                    return caseView.Rows.Where(c => c.GetValue(ColumnName) != null && uniqueLowerList.Contains(c.GetValue(ColumnName).ToLower()));

                case CompareMethodEnum.BeginsWith:
                    {
                        if (CompareValue == null)
                        {
                            throw new FilterErrorException($"{GetType()} - CompareValue is null");
                        }

                        // Lowercase the comparand once outside the delegate so the predicate
                        // does not lowercase it again for every row. The compareValue side still
                        // lowercases per row.
                        var lowerCompare = (CompareValue as string)?.ToLower();
                        // The length check comes first so Substring never runs past the end;
                        // "Hello" with "he" takes "He", lowercases it to "he" and matches.
                        return caseView.Rows
                            .Select(c => new { c, compareValue = c.GetValue(ColumnName) as string })
                            .Where(a => a.compareValue != null && a.compareValue.Length >= lowerCompare.Length && a.compareValue.Substring(0, lowerCompare.Length).ToLower() == lowerCompare)
                            .Select(a => a.c);
                    }
                case CompareMethodEnum.EndsWith:
                    {
                        if (CompareValue == null)
                        {
                            throw new FilterErrorException($"{GetType()} - CompareValue is null");
                        }

                        // Lowercase the suffix once outside the delegate; see BeginsWith for full rationale.
                        var lowerCompare = (CompareValue as string)?.ToLower();
                        // The suffix is taken from the end of the row value; "report.PDF" (10
                        // characters) with ".pdf" (4) takes Substring(6), ".PDF", which lowercases
                        // to a match.
                        return caseView.Rows
                            .Select(c => new { c, compareValue = c.GetValue(ColumnName) as string })
                            .Where(a => a.compareValue != null && a.compareValue.Length >= lowerCompare.Length && a.compareValue.Substring(a.compareValue.Length - lowerCompare.Length).ToLower() == lowerCompare)
                            .Select(a => a.c);
                    }
                case CompareMethodEnum.Contains:
                    {
                        if (CompareValue == null)
                        {
                            throw new FilterErrorException($"{GetType()} - CompareValue is null");
                        }

                        // Unlike the other cases, a non-string CompareValue is rejected here
                        // instead of leaving a null comparand.
                        var lowerCompare = (CompareValue as string)?.ToLower() ?? throw new FilterErrorException($"{GetType()} - CompareValue is not a string");

                        // An empty CompareValue matches every row with a non-null value, since
                        // every string contains the empty string.
                        return caseView.Rows
                            .Select(c => new { c, compareValue = c.GetValue(ColumnName) as string })
                            .Where(a => a.compareValue != null && a.compareValue.ToLower().Contains(lowerCompare))
                            .Select(a => a.c);
                    }
                default:
                    // Any other enum value has no text comparison defined, so the filter stops
                    // with an error naming the method.
                    throw new FilterErrorException($"{GetType()} -  CompareMethod: {CompareMethod} is unknown");
            }
        }
    }
}
