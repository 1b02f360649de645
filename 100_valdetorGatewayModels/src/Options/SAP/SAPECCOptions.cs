/*
 * Declares no members, so it carries only what SAPOptions defines.
 */
namespace valdetor.Gateway.Models.Options.SAP
{
    public class SAPECCOptions : SAPOptions
    {
    }
}
