/*
 * Implements the mapper-list interface with a Data getter that returns null.
 */
using System.Collections.Generic;

namespace valdetor.BlockViews
{
    public class ValdetorViewMapperListService : IValdetorViewMapperList
    {
        public List<ValdetorViewMapper> Data { get { return null; } }

    }
}
