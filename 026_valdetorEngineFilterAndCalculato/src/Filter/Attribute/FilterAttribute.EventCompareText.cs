/*
 * Selects the case rows of a view whose events hold a text attribute that matches the filter's
 * CompareMethod, CompareValue or CompareArray, comparing without regard to letter case by lowering
 * both sides with ToLower. Each branch returns a lazy Where over caseView.Rows, and a case is kept
 * when at least one of its events passes the inner test. When ActivityNameIfEventAttribute is set,
 * only events of that activity are tested. Otherwise every event of the case is tested.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using valdetor.Engine.Model.Super;

namespace valdetor.Engine.FilterAndCalculator.Filter.Attribute
{ 
    public sealed partial class FilterAttribute : IFilter
    {
        /// <summary>
        /// The switch, its argument checks and its exceptions run when this method is called. The
        /// lambdas capture this, so ColumnName and ActivityNameIfEventAttribute are read only when
        /// the returned sequence is enumerated.
        /// </summary>
        private IEnumerable<SuperCaseRow> EventCompareText(SuperCaseView caseView)
        {
            switch (CompareMethod)
            {
                case CompareMethodEnum.Equal:
                    // A null CompareValue means "value is missing": string.IsNullOrEmpty treats a
                    // null and an empty attribute alike, so either one lets the case through.
                    if (CompareValue == null)
                    {
                        // make sure that we are filtering on an event attribute
                        if (!string.IsNullOrEmpty(ActivityNameIfEventAttribute))
                        {
                            return caseView.Rows.Where(c => c.Events.Where(p => p.Activity == ActivityNameIfEventAttribute && string.IsNullOrEmpty(p.GetValue(ColumnName))).Any());
                        }

                        // this must be a case attribute
                        return caseView.Rows.Where(c => c.Events.Where(p => string.IsNullOrEmpty(p.GetValue(ColumnName))).Any());
                    }

                    // The compare value is lowered once, outside the lambdas, so each event needs
                    // only its own value lowered. ToLower uses the current culture. For example,
                    // "Approved" and "APPROVED" both become "approved" and match.
                    string lowerCompare = (CompareValue as string)?.ToLower();
                    // A non-string CompareValue turns into null through the as cast, so a number
                    // or date here throws instead of matching nothing.
                    if (lowerCompare == null)
                        throw new FilterErrorException($"{GetType()} - CompareValue is not a string");

                    // make sure that we are filtering on an event attribute
                    if (!string.IsNullOrEmpty(ActivityNameIfEventAttribute))
                    {
                        // An event counts only if it belongs to the named activity, its value is a
                        // string, and that lowered string equals the lowered compare value.
                        return caseView.Rows.Where(c => c.Events.Where(p => p.Activity == ActivityNameIfEventAttribute)
                                                                .Where(p => p.GetValue(ColumnName) is string)
                                                                .Where(p => (p.GetValue(ColumnName) as string).ToLower() == lowerCompare)
                                                                .Any());
                    }
                    
                    // this must be a case attribute
                    return caseView.Rows.Where(c => c.Events.Where(p => p.GetValue(ColumnName) is string)
                                                            .Where(p => (p.GetValue(ColumnName) as string).ToLower() == lowerCompare)
                                                            .Any());
                    
                // A case passes NotEqual when any single event differs, not when all do. For
                // example, a case with values "a" and "b" passes NotEqual "a" because of "b".
                case CompareMethodEnum.NotEqual:
                    if (!string.IsNullOrEmpty(ActivityNameIfEventAttribute))
                    {
                        // make sure that we are filtering on an event attribute

                        if (CompareValue == null)
                        {
                            // With a null CompareValue, NotEqual keeps cases where an event of the
                            // activity has a non-empty value, the mirror of the Equal test.
                            return caseView.Rows.Where(c => c.Events.Where(p => p.Activity == ActivityNameIfEventAttribute && !string.IsNullOrEmpty(p.GetValue(ColumnName))).Any());
                        }
                        // This reuses the lowerCompare variable declared in the Equal section,
                        // because locals declared in one switch section are in scope across the
                        // whole switch block.
                        lowerCompare = (CompareValue as string)?.ToLower();
                        if (lowerCompare == null)
                            throw new FilterErrorException($"{GetType()} - CompareValue is not a string");

                        // Events whose value is not a string are dropped before the test, so they
                        // never count as "not equal".
                        return caseView.Rows.Where(c => c.Events.Where(p => p.Activity == ActivityNameIfEventAttribute)
                                                                .Where(p => p.GetValue(ColumnName) is string)
                                                                .Where(p => (p.GetValue(ColumnName) as string).ToLower() != lowerCompare)
                                                                .Any());
                    }

                    // this must be a case attribute
                    if (CompareValue == null)
                    {
                        // Without an activity name, a case passes if any of its events has a
                        // non-empty value in the column.
                        return caseView.Rows.Where(c => c.Events.Where(p => !string.IsNullOrEmpty(p.GetValue(ColumnName))).Any());
                    }

                    lowerCompare = (CompareValue as string)?.ToLower();
                    if (lowerCompare == null)
                        throw new FilterErrorException($"{GetType()} - CompareValue is not a string");


                    return caseView.Rows.Where(c => c.Events.Where(p => p.GetValue(ColumnName) is string)
                                                                                .Where(p => (p.GetValue(ColumnName) as string).ToLower() != lowerCompare)
                                                                                .Any());


                // IsOneOf reads CompareArray instead of CompareValue.
                case CompareMethodEnum.IsOneOf:

                    // The array must really be a string[], since an array of another element type
                    // or a List fails the as cast and throws.
                    string[] compareArray = CompareArray as string[];
                    if (compareArray == null)
                        throw new FilterErrorException($"{GetType()} - CompareArray is not a string array");

                    // Null entries become "" and duplicates collapse after lowering. For example,
                    // ["A", "a", null] becomes ["a", ""]. Since event values pass an is string
                    // check first, the "" entry matches only values that are empty strings.
                    List<string> uniqueLowerList = compareArray.Select(p => p == null ? "" : p.ToLower()).Distinct().ToList();

                    // make sure that we are filtering on an event attribute
                    if (!string.IsNullOrEmpty(ActivityNameIfEventAttribute))
                    {
                        // For each event of the activity, List.Contains scans uniqueLowerList, so
                        // the cost grows with the list length times the event count.
                        return caseView.Rows.Where(c => c.Events.Where(p => p.Activity == ActivityNameIfEventAttribute)
                                                                .Where(p => p.GetValue(ColumnName) is string)
                                                                .Where(p => uniqueLowerList.Contains((p.GetValue(ColumnName) as string).ToLower()))
                                                                .Any());
                    }
                    
                    // this must be a case attribute
                    return caseView.Rows.Where(c => c.Events.Where(p => p.GetValue(ColumnName) is string)
                                                            .Where(p => uniqueLowerList.Contains((p.GetValue(ColumnName) as string).ToLower()))
                                                            .Any());
                    
                // Unlike Equal and NotEqual, a null CompareValue is an error here and raises
                // ArgumentNullException, since "begins with nothing" has no meaning.
                case CompareMethodEnum.BeginsWith:
                    if (CompareValue == null)
                        throw new ArgumentNullException("CompareValue");

                    // An empty compare string makes StartsWith true for every string value, so
                    // every case with any string value in the column passes.
                    string lowerCompareBegin = (CompareValue as string)?.ToLower();
                    if (lowerCompareBegin == null)
                        throw new FilterErrorException($"{GetType()} - CompareValue is not a string");

                    // make sure that we are filtering on an event attribute
                    if (!string.IsNullOrEmpty(ActivityNameIfEventAttribute))
                    {
                        // StartsWith(string) compares using the current culture, in step with the
                        // culture-aware ToLower on both sides.
                        return caseView.Rows.Where(c => c.Events.Where(p => p.Activity == ActivityNameIfEventAttribute)
                                                                .Where(p => p.GetValue(ColumnName) is string)
                                                                .Where(p => (p.GetValue(ColumnName) as string).ToLower().StartsWith(lowerCompareBegin))
                                                                .Any());
                    }
                    
                    // this must be a case attribute
                    return caseView.Rows.Where(c => c.Events.Where(p => p.GetValue(ColumnName) is string)
                                                            .Where(p => (p.GetValue(ColumnName) as string).ToLower().StartsWith(lowerCompareBegin))
                                                            .Any());
                    
                // EndsWith follows the same rules as BeginsWith: a null value throws, a non-string
                // value throws FilterErrorException, and an empty string matches every string
                // value.
                case CompareMethodEnum.EndsWith:
                    if (CompareValue == null)
                        throw new ArgumentNullException("CompareValue");

                    string lowerCompareEnd = (CompareValue as string)?.ToLower();
                    if (lowerCompareEnd == null)
                        throw new FilterErrorException($"{GetType()} - CompareValue is not a string");

                    // make sure that we are filtering on an event attribute
                    if (!string.IsNullOrEmpty(ActivityNameIfEventAttribute))
                    {
                        return caseView.Rows.Where(c => c.Events.Where(p => p.Activity == ActivityNameIfEventAttribute)
                                                                .Where(p => p.GetValue(ColumnName) is string)
                                                                .Where(p => (p.GetValue(ColumnName) as string).ToLower().EndsWith(lowerCompareEnd))
                                                                .Any());
                    }

                    // this must be a case attribute
                    return caseView.Rows.Where(c => c.Events.Where(p => p.GetValue(ColumnName) is string)
                                                            .Where(p => (p.GetValue(ColumnName) as string).ToLower().EndsWith(lowerCompareEnd))
                                                            .Any());
                    
                // Contains also rejects a null CompareValue. Here string.Contains compares
                // ordinally on the two lowered strings.
                case CompareMethodEnum.Contains:
                    if (CompareValue == null)
                        throw new ArgumentNullException("CompareValue");

                    string lowerCompareContains = (CompareValue as string)?.ToLower();
                    if (lowerCompareContains == null)
                        throw new FilterErrorException($"{GetType()} - CompareValue is not a string");

                    // make sure that we are filtering on an event attribute
                    if (!string.IsNullOrEmpty(ActivityNameIfEventAttribute))
                    {
                        // An event matches when its lowered value holds the lowered compare text
                        // anywhere. For example, "Invoice Sent" matches "sent".
                        return caseView.Rows.Where(c => c.Events.Where(p => p.Activity == ActivityNameIfEventAttribute)
                                                                .Where(p => p.GetValue(ColumnName) is string)
                                                                .Where(p => (p.GetValue(ColumnName) as string).ToLower().Contains(lowerCompareContains))
                                                                .Any());
                    }

                    // this must be a case attribute
                    return caseView.Rows.Where(c => c.Events.Where(p => p.GetValue(ColumnName) is string)
                                                            .Where(p => (p.GetValue(ColumnName) as string).ToLower().Contains(lowerCompareContains))
                                                            .Any());

                // Any CompareMethod without a case above, such as a numeric or date comparison,
                // throws ArgumentNullException naming CompareMethod.
                default:
                    throw new ArgumentNullException("CompareMethod");
            }


        }
    }
}
