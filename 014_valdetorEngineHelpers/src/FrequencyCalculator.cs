/*
 * Groups the cases of a case view by the value a case column holds for each, putting them into
 * buckets keyed by an integer value. A caller builds FrequencyCalculator with view, column name
 * and includeNull, calls Calculate, then reads FrequencyValuesInt, which stays null until
 * Calculate handles a case-level string or Int32 column. FrequencyValuesInt maps each value to a
 * SingleFrequencyInt that holds its cases by case id, and keeps rows without a value in the
 * separate NullFrequency bucket.
 */
using System;
using System.Linq;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;

namespace valdetor.Engine.Helpers
{
    public class SingleFrequencyInt
    {
        public int Value { get; set; }

        /// <summary>
        /// Dictionary.Add throws ArgumentException if this case id was already added, so a case can
        /// sit in a bucket only once.
        /// </summary>
        public void AddCase(SuperCaseRow superCaseRow)
        {
            if (superCaseRow.CaseIdString == null)
            {
                throw new ArgumentNullException("CaseIdString");
            }

            CaseDictionary.Add(superCaseRow.CaseIdString, superCaseRow);
        }

        public System.Collections.Generic.Dictionary<string,SuperCaseRow> CaseDictionary { get; set; } = new System.Collections.Generic.Dictionary<string, SuperCaseRow>();
    }

    public class FrequencyValuesInt
    {
        /// <summary>
        /// Builds a new array from the dictionary on every read; NullFrequency is not part of it.
        /// </summary>
        public SingleFrequencyInt[] FrequencyItems
        {
            get
            {
                return FrequencyDictionary.Values.ToArray();
            }
        }

        /// <summary>
        /// This is a dictonary of the Frequency items. The Key is the integer value. The item contains the integer value and
        /// the list of cases that match this value.
        /// </summary>
        public System.Collections.Generic.Dictionary<int, SingleFrequencyInt> FrequencyDictionary { get; set; } = new System.Collections.Generic.Dictionary<int, SingleFrequencyInt>();

        /// <summary>
        /// Keeps rows with no value apart from the dictionary; its Value stays 0, which does not
        /// clash with a real key of 0.
        /// </summary>
        public SingleFrequencyInt NullFrequency = new SingleFrequencyInt();

        /// <summary>
        /// Finds or creates the bucket for valueInt. Example: cases with values 5, 5, 7 give two
        /// buckets, where bucket 5 holds two cases.
        /// </summary>
        public void AddNew(int valueInt, SuperCaseRow caseRow)
        {
            if (FrequencyDictionary.ContainsKey(valueInt))
            {
                var item = FrequencyDictionary[valueInt];
                if (item == null)
                {
                    throw new ArgumentNullException("FrequencyDictionary[valueInt]");
                }
                item.AddCase(caseRow);
            }
            else
            {
                var item = new SingleFrequencyInt() { Value = valueInt };
                item.AddCase(caseRow);
                FrequencyDictionary.Add(valueInt, item);
            }
        }
    }

    public class FrequencyCalculator
    {
        public SuperCaseView CaseView { get; set; }

        public string ColumnName { get; set; }

        public bool IncludeNull { get; set; }

        private FrequencyValuesInt _frequencyValuesInt = null;

        public FrequencyValuesInt FrequencyValuesInt
        {
            get
            {
                return _frequencyValuesInt;
            }
        }

        public FrequencyCalculator(SuperCaseView caseView, string columnName, bool includeNull)
        {
            CaseView = caseView;
            ColumnName = columnName;
            IncludeNull = includeNull;
        }

        /// <summary>
        /// The checks run before any work, so a missing view, a null name or an unknown column
        /// throws and leaves the earlier result untouched.
        /// </summary>
        public void Calculate()
        {
            if (CaseView == null)
            {
                throw new ArgumentNullException("CaseView");
            }

            if (ColumnName == null)
            {
                throw new ArgumentNullException("ColumnName");
            }

            if (!CaseView.HasColumn(ColumnName))
            {
                throw new ArgumentException($"{ColumnName} doesn't exist in log");
            }

            var column = CaseView.Log.GetColumn(ColumnName);
            if (column != null)
            {
                // Case-level columns are bucketed by data type; other sources go to the event
                // path.
                if (column.Source == SourceEnum.Case)
                {
                    switch (column.DataType)
                    {
                        case TypeEnum.String:
                            CalculateCaseFrequencyString(CaseView, column, IncludeNull);
                            break;

                        case TypeEnum.Int32:
                            CalculateCaseFrequencyInt(CaseView, column, IncludeNull);
                            break;
                    }
                }
                else
                {
                    CalculateEventFrequency(CaseView, column);
                }
            }
        }

        /// <summary>
        /// This calculated the case frequency for a specific column
        /// </summary>
        /// <param name="caseView"></param>
        /// <param name="column"></param>
        /// <param name="includeNull">This is not supported. Placeholder</param>
        private void CalculateCaseFrequencyInt(SuperCaseView caseView, SuperColumn column, bool includeNull)
        {
            // Each run replaces the previous result with a fresh set of buckets.
            _frequencyValuesInt = new FrequencyValuesInt();
            var intArray = column.GetIntArray();
            if (intArray == null)
            {
                throw new ArgumentNullException("intArray");
            }

            foreach (var caseItem in caseView.Rows)
            {
                // The column array is indexed by the row's RowIndex, so it spans the whole log
                // while the view's rows pick entries from it.
                var value = intArray[caseItem.RowIndex];
                if (value.HasValue)
                {
                    _frequencyValuesInt.AddNew(value.Value, caseItem);
                }
                else
                {
                    _frequencyValuesInt.NullFrequency.AddCase(caseItem);
                }
            }
        }

        private void CalculateCaseFrequencyString(SuperCaseView caseView, SuperColumn column, bool includeNull)
        {
            _frequencyValuesInt = new FrequencyValuesInt();
            // String values arrive as integer codes, which become the bucket keys; -1 marks a row
            // with no value.
            var stringArray = column.GetStringArray();
            if (stringArray == null)
            {
                throw new ArgumentNullException("stringArray");
            }

            foreach (var caseItem in caseView.Rows)
            {
                var value = stringArray[caseItem.RowIndex];
                if (value == -1)
                {
                    // Rows without a value are recorded only when includeNull is set; otherwise
                    // they appear in no bucket.
                    if (includeNull)
                    {
                        _frequencyValuesInt.NullFrequency.AddCase(caseItem);
                    }
                }
                else
                {
                    _frequencyValuesInt.AddNew(value, caseItem);
                }
            }
        }

        private void CalculateEventFrequency(SuperCaseView caseView, SuperColumn column)
        {
            switch (column.DataType)
            {
                case TypeEnum.String:
                    break;

                case TypeEnum.Int32:
                    break;

                case TypeEnum.DateTime:
                    break;

                case TypeEnum.TimeSpan:
                    break;

                case TypeEnum.Boolean:
                    break;
            }
        }
    }
}
