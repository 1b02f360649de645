/*
 * Keeps conformance issues in insertion order and gives each added issue a numeric ID. Issues can
 * be looked up by key, ID or name pair. Add and AddPreservingId both refuse an issue whose Key is
 * null, which means both names are null. Saving writes a count followed by each issue's own
 * versioned record, and loading reads records back until that count is reached.
 */
using valdetor.SuperWriter;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace valdetor.Engine.Model.Super
{
    public sealed class SuperConformanceIssueList
    {
        private readonly List<SuperConformanceIssue> _list;

        public SuperConformanceIssueList()
        {
            _list = new List<SuperConformanceIssue>();
        }

        /// <summary>
        /// Returns null and adds nothing when the issue has neither a rule name nor a group name.
        /// </summary>
        public SuperConformanceIssue Add(SuperConformanceIssue issue)
        {
            if (issue.Key == null)
                return null;

            if (_list.Count > 0)
            {
                // The new ID is one more than the largest existing ID, not the count. For example,
                // with IDs 1, 2 and 5 the new issue gets 6, and an empty list starts at 1.
                int maxId = _list.Max(p => p.ConformanceIssueId);
                issue.ConformanceIssueId = maxId + 1;
            }
            else
                issue.ConformanceIssueId = 1;

            _list.Add(issue);

            return issue;
        }

        /// <summary>
        /// Adds an issue preserving its existing ConformanceIssueId.
        /// </summary>
        public SuperConformanceIssue AddPreservingId(SuperConformanceIssue issue)
        {
            if (issue.Key == null)
                return null;

            _list.Add(issue);

            return issue;
        }

        public void SaveToStream(Stream stream)
        {
            var writer = new SuperBinaryWriter(stream);
            int version = 1;
            writer.Write(version);
            writer.Write(_list.Count);
            // Each issue opens its own writer on the same stream and writes its own version header
            // after this list's header.
            foreach (SuperConformanceIssue act in _list)
                act.SaveToStream(stream);
        }

        public void LoadFromStream(Stream stream)
        {
            var reader = new SuperBinaryReader(stream);

            int version = reader.ReadInt32();

            int count = reader.ReadInt32();
            // Loaded issues are appended to any already present, and they keep the IDs read from
            // the stream.
            for (int i = 0; i < count; i++)
            {
                var newAct = new SuperConformanceIssue();
                newAct.LoadFromStream(stream);
                _list.Add(newAct);
            }
        }

        public IEnumerable<SuperConformanceIssue> GetAll()
        {
            // Returns the live list, so callers see later additions and removals.
            return _list;
        }

        public SuperConformanceIssue GetByKey(string key)
        {
            if (key == null)
                return null;

            return _list.FirstOrDefault(p => p.Key == key);
        }

        public SuperConformanceIssue GetById(int id)
        {
            return _list.FirstOrDefault(p => p.ConformanceIssueId == id);
        }

        public SuperConformanceIssue GetByNames(string ruleName, string ruleGroupName)
        {
            // Matches both names exactly, with null matching only null.
            return _list.FirstOrDefault(p => p.RuleName == ruleName && p.RuleGroupName == ruleGroupName);
        }

        public void Remove(SuperConformanceIssue issue)
        {
            _list.Remove(issue);
        }
    }
}
