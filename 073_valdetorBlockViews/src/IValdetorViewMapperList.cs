/*
 * Contract that exposes a list of ValdetorViewMapper entries through Data.
 */
using System.Collections.Generic;

namespace valdetor.BlockViews
{
    public interface IValdetorViewMapperList
    {
        List<ValdetorViewMapper> Data { get; }
    }
}
