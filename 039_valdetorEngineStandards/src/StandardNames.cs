/*
 * Holds the process-standard identifiers as string constants and lists them all. Only five of them
 * map to attribute classes in StandardAttributesHelper.GetTypeFromProcessName.
 */
using System.Collections.Generic;

namespace valdetor.Engine.Standards
{
    public class StandardNames
    {
        public const string Generic = "Generic";

        public const string AccountsPayable = "AccountsPayable";

        public const string Procurement = "Procurement";

        public const string ProcureToPay = "ProcureToPay";

        public const string AccountsReceivable = "AccountsReceivable";

        public const string OrderToCash = "OrderToCash";

        public const string CreditApplications = "CreditApplications";

        public const string Manufacturing = "Manufacturing";

        public const string ServiceTickets = "ServiceTickets";

        public const string SalesCloud = "SalesCloud";

        public const string ServiceCloud = "ServiceCloud";

        public static System.Collections.Generic.List<string> GetAllStandardNames()
        {
            // Builds a new list on each call, so callers may modify it without affecting others;
            // it holds all eleven constants, with Generic first.
            return new System.Collections.Generic.List<string>()
            {
                StandardNames.Generic, StandardNames.AccountsPayable, StandardNames.AccountsReceivable, StandardNames.CreditApplications, StandardNames.Manufacturing, StandardNames.OrderToCash, StandardNames.Procurement, StandardNames.ProcureToPay, StandardNames.SalesCloud, StandardNames.ServiceCloud, StandardNames.ServiceTickets
            };
        }
    }
}
