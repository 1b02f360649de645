/*
 * Converts between DatasourceType members and the display strings in DatasourceTypeConstants
 * through two mirrored switches. The two methods share no state and can be called in any order.
 * For each member that has a case in both switches, converting to a string and back returns the
 * same member. Members without a case become an empty string, and that string, like any other
 * unmatched text, converts back to Unknown.
 */
using System;
using valdetor.Gateway.Models.Datasource;

namespace valdetor.Gateway.Models.EnumHelpers
{
    public static class DatasourceTypeEnumHelper
    {
        /// <summary>
        /// Returns the constant paired with the given member; for example, DataWarehouse gives
        /// "valdetor Data Warehouse". A member with no case, or an integer cast to DatasourceType
        /// outside the declared values, reaches the final return instead of throwing.
        /// </summary>
        public static String ConvertToString(DatasourceType datasourceType)
        {
            switch (datasourceType)
            {
                case DatasourceType.Dynamics365FinanceAndOperations:
                    return DatasourceTypeConstants.Dynamics365FinanceAndOperations;
                case DatasourceType.NetSuite:
                    return DatasourceTypeConstants.NetSuite;
                case DatasourceType.Salesforce:
                    return DatasourceTypeConstants.Salesforce;
                case DatasourceType.AzureDevOps:
                    return DatasourceTypeConstants.AzureDevOps;
                case DatasourceType.DynamicsAX:
                    return DatasourceTypeConstants.DynamicsAX;
                case DatasourceType.Frontier:
                    return DatasourceTypeConstants.Frontier;
                case DatasourceType.Infor:
                    return DatasourceTypeConstants.Infor;
                case DatasourceType.JAGGAERONE:
                    return DatasourceTypeConstants.JAGGAERONE;
                case DatasourceType.JDEdwards:
                    return DatasourceTypeConstants.JDEdwards;
                case DatasourceType.Medius:
                    return DatasourceTypeConstants.Medius;
                case DatasourceType.OracleFusionFinancialsCloud:
                    return DatasourceTypeConstants.OracleFusionFinancialsCloud;
                case DatasourceType.QAD:
                    return DatasourceTypeConstants.QAD;
                case DatasourceType.Sage:
                    return DatasourceTypeConstants.Sage;
                case DatasourceType.SAPECC:
                    return DatasourceTypeConstants.SAPECC;
                case DatasourceType.SAPS4A1HANA:
                    return DatasourceTypeConstants.SAPS4A1HANA;
                case DatasourceType.SQLServer:
                    return DatasourceTypeConstants.SQLServer;
                case DatasourceType.Viewpoint:
                    return DatasourceTypeConstants.Viewpoint;
                case DatasourceType.DataWarehouse:
                    return DatasourceTypeConstants.DataWarehouse;
            }

            // Empty rather than null, so callers can use the result without a null check;
            // ConvertFromString maps this empty string to Unknown.
            return String.Empty;
        }

        /// <summary>
        /// Matches the input with C#'s ordinal, case-sensitive string switch and does no trimming
        /// or normalizing, so "Netsuite" gives NetSuite while "NetSuite" or "SAP ECC " with a
        /// trailing space fall through to Unknown.
        /// </summary>
        public static DatasourceType ConvertFromString(string datasourceTypeString)
        {
            // A null input matches no case label and does not throw, so it also ends at Unknown.
            // If two constants had the same text, they would be duplicate case labels and the
            // switch would not compile.
            switch (datasourceTypeString)
            {
                case DatasourceTypeConstants.Dynamics365FinanceAndOperations:
                    return DatasourceType.Dynamics365FinanceAndOperations;
                case DatasourceTypeConstants.NetSuite:
                    return DatasourceType.NetSuite;
                case DatasourceTypeConstants.Salesforce:
                    return DatasourceType.Salesforce;
                case DatasourceTypeConstants.AzureDevOps:
                    return DatasourceType.AzureDevOps;
                case DatasourceTypeConstants.DynamicsAX:
                    return DatasourceType.DynamicsAX;
                case DatasourceTypeConstants.Frontier:
                    return DatasourceType.Frontier;
                case DatasourceTypeConstants.Infor:
                    return DatasourceType.Infor;
                case DatasourceTypeConstants.JAGGAERONE:
                    return DatasourceType.JAGGAERONE;
                case DatasourceTypeConstants.JDEdwards:
                    return DatasourceType.JDEdwards;
                case DatasourceTypeConstants.Medius:
                    return DatasourceType.Medius;
                case DatasourceTypeConstants.OracleFusionFinancialsCloud:
                    return DatasourceType.OracleFusionFinancialsCloud;
                case DatasourceTypeConstants.QAD:
                    return DatasourceType.QAD;
                case DatasourceTypeConstants.Sage:
                    return DatasourceType.Sage;
                case DatasourceTypeConstants.SAPECC:
                    return DatasourceType.SAPECC;
                case DatasourceTypeConstants.SAPS4A1HANA:
                    return DatasourceType.SAPS4A1HANA;
                case DatasourceTypeConstants.SQLServer:
                    return DatasourceType.SQLServer;
                case DatasourceTypeConstants.Viewpoint:
                    return DatasourceType.Viewpoint;
                case DatasourceTypeConstants.DataWarehouse:
                    return DatasourceType.DataWarehouse;
            }

            // Catches null, empty and unrecognized input alike, so callers cannot tell these apart
            // from a real Unknown; the text "Unknown" has no case of its own and arrives here too.
            return DatasourceType.Unknown;
        }
    }
}
