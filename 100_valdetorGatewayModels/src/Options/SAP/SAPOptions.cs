namespace valdetor.Gateway.Models.Options.SAP
{
    /// <summary>
    /// The shared base of the SAP datasource options (SAPECCOptions, SAPS4A1HANAOptions). Nothing
    /// reads SAP settings yet, so it holds no members.
    /// </summary>
    public class SAPOptions
    {
    }
}
