/*
 * Like SAPECCOptions, an empty subclass of SAPOptions with no members of its own.
 */
namespace valdetor.Gateway.Models.Options.SAP
{
    public class SAPS4A1HANAOptions : SAPOptions
    {
    }
}
