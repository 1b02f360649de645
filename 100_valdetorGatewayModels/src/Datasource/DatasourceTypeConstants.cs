/*
 * Holds the display strings that DatasourceTypeEnumHelper pairs with DatasourceType members; they
 * are also its case labels, so changing one changes which input text ConvertFromString accepts.
 */
namespace valdetor.Gateway.Models.Datasource
{
    public static class DatasourceTypeConstants
    {
        public const string Dynamics365FinanceAndOperations = "Dynamics 365 Finance and Operations";
        public const string DynamicsAX = "Dynamics AX";
        public const string Frontier = "Frontier";
        public const string Infor = "Infor";
        public const string JAGGAERONE = "JAGGAER ONE";
        public const string JDEdwards = "JD Edwards";
        public const string Medius = "Medius";
        /// <summary>
        /// Spelled with a lowercase s, so only "Netsuite" converts back to DatasourceType.NetSuite,
        /// not "NetSuite".
        /// </summary>
        public const string NetSuite = "Netsuite";
        public const string OracleFusionFinancialsCloud = "Oracle Fusion Financials Cloud";
        public const string QAD = "QAD";
        public const string Sage = "Sage";
        public const string SAPECC = "SAP ECC";
        public const string SAPS4A1HANA = "SAP S/4 A1 HANA";
        public const string SQLServer = "SQLServer";
        public const string Unknown = "Unknown";
        public const string Viewpoint = "Viewpoint";
        /// <summary>
        /// Adds a leading word that the member name lacks; ConvertFromString needs this full text.
        /// </summary>
        public const string DataWarehouse = "valdetor Data Warehouse";
        public const string Salesforce = "Salesforce";
        public const string AzureDevOps = "AzureDevOps";
        public const string ServiceNow = "ServiceNow";
    }
}
