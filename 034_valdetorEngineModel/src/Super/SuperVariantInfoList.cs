/*
 * Stores variant descriptions in a dictionary keyed by VariantFullString, with case-sensitive
 * ordinal matching and at most one entry per key.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace valdetor.Engine.Model.Super
{
    public class SuperVariantInfoList
    {
        private readonly Dictionary<string, SuperVariantInfo> _variantInfoList;

        public SuperVariantInfoList()
        {
            _variantInfoList = new Dictionary<string, SuperVariantInfo>();
        }

        public void Clear()
        {
            _variantInfoList.Clear();
        }

        public void AddVariantInfo(SuperVariantInfo variantInfo)
        {
            // A second entry with the same full string throws; a null full string makes the
            // dictionary throw ArgumentNullException.
            if (_variantInfoList.ContainsKey(variantInfo.VariantFullString))
            {
                throw new ArgumentException("Variant Info is already in the list: " + variantInfo.VariantFullString);
            }
            _variantInfoList.Add(variantInfo.VariantFullString, variantInfo);
        }

        public SuperVariantInfo GetVariantInfo(string variantFullString)
        {
            // A null key returns null here, which avoids the exception the dictionary would throw.
            if (variantFullString == null)
            {
                return null;
            }
            if (_variantInfoList.TryGetValue(variantFullString, out SuperVariantInfo info))
            {
                return info;
            }
            return null;
        }

        public IEnumerable<SuperVariantInfo> GetVariantInfoList()
        {
            // Returns the dictionary's live value collection, so later adds show up, and changing
            // the list while it is being enumerated throws InvalidOperationException.
            return _variantInfoList.Values;
        }
    }
}
