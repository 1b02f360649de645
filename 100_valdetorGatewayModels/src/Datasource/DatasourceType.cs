/*
 * Lists the datasource kinds that DatasourceTypeEnumHelper converts to and from display strings.
 */
namespace valdetor.Gateway.Models.Datasource
{
    /// <summary>
    /// Members take implicit values from 0 in declared order, so inserting one renumbers every
    /// member after it.
    /// </summary>
    public enum DatasourceType
    {
        Dynamics365FinanceAndOperations,
        DynamicsAX,
        Frontier,
        Infor,
        JAGGAERONE,
        JDEdwards,
        Medius,
        NetSuite,
        OracleFusionFinancialsCloud,
        QAD,
        Sage,
        SAPECC,
        SAPS4A1HANA,
        SQLServer,
        Unknown,
        Viewpoint,
        Salesforce,
        DataWarehouse,
        AzureDevOps,
        ServiceNow
    }
}
