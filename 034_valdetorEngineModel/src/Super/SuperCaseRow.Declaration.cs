using valdetor.Engine.Types;
using valdetor.SuperLogging;
using valdetor.SuperWriter;
using System;


namespace valdetor.Engine.Model.Super
{
    public sealed partial class SuperCaseRow : SuperRow, IEquatable<SuperCaseRow>
    {
    }
}
