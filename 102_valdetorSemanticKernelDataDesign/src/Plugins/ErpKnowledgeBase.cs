/*
 * Holds fixed lookup tables that map six canonical ERP system names and five process codes to
 * lists of table names, along with case-insensitive alias tables, per-system indicator tables and
 * per-system naming patterns. Free-form input is expected to go through NormalizeSystem and
 * NormalizeProcess first, which turn user text into the canonical keys. GetTables then looks those
 * keys up in the nested dictionary by exact, case-sensitive match, so calling it with raw input
 * will often return null. The static dictionaries are built once and only read by the helper
 * methods. The process codes appear in several places: NormalizeProcess, GetSupportedProcesses,
 * GetProcessDescription and the inner keys of each system entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace valdetor.SemanticKernel.DataDesigner.Plugins
{
    /// <summary>
    /// Knowledge base for ERP systems and their standard tables, naming conventions,
    /// and process name aliases.
    /// </summary>
    public static class ErpKnowledgeBase
    {
        #region Table Knowledge

        /// <summary>
        /// Maps ERP systems and process areas to their standard table names.
        /// Structure: System -> Process Area (AP, AR, P2P, O2C, GL) -> List of tables
        /// </summary>
        public static readonly IReadOnlyDictionary<string, IReadOnlyDictionary<string, string[]>> TablesBySystemAndProcess =
            new Dictionary<string, IReadOnlyDictionary<string, string[]>>
            {
                // Microsoft Dynamics AX
                ["DynamicsAX"] = new Dictionary<string, string[]>
                {
                    ["AP"] = new[] { "VendTable", "VendTrans", "VendTransOpen", "VendInvoiceJour", "VendInvoiceTrans", "VendSettlement", "VendGroup", "VendBankAccount" },
                    ["AR"] = new[] { "CustTable", "CustTrans", "CustTransOpen", "CustInvoiceJour", "CustInvoiceTrans", "CustSettlement", "CustGroup", "CustBankAccount" },
                    ["P2P"] = new[] { "PurchTable", "PurchLine", "PurchParmTable", "VendPackingSlipJour", "VendPackingSlipTrans", "VendInvoiceJour", "VendInvoiceTrans", "VendTrans", "VendSettlement", "PurchReqTable", "PurchReqLine" },
                    ["O2C"] = new[] { "SalesTable", "SalesLine", "SalesParmTable", "CustPackingSlipJour", "CustPackingSlipTrans", "CustInvoiceJour", "CustInvoiceTrans", "CustTrans", "CustSettlement", "SalesQuotationTable", "SalesQuotationLine" },
                    ["GL"] = new[] { "LedgerJournalTable", "LedgerJournalTrans", "GeneralJournalEntry", "GeneralJournalAccountEntry", "LedgerEntry", "MainAccount", "DimensionAttributeValueCombination" }
                },

                // SAP ERP
                ["SAP"] = new Dictionary<string, string[]>
                {
                    ["AP"] = new[] { "LFA1", "LFB1", "LFBK", "BKPF", "BSEG", "BSIK", "BSAK", "RBKP", "RSEG" },
                    ["AR"] = new[] { "KNA1", "KNB1", "KNBK", "BKPF", "BSEG", "BSID", "BSAD" },
                    ["P2P"] = new[] { "EKKO", "EKPO", "EBAN", "EBKN", "EKBE", "EKET", "EKES", "RBKP", "RSEG", "BKPF", "BSEG", "BSIK", "BSAK" },
                    ["O2C"] = new[] { "VBAK", "VBAP", "VBEP", "VBKD", "LIKP", "LIPS", "VBRK", "VBRP", "VBFA", "BKPF", "BSEG", "BSID", "BSAD" },
                    ["GL"] = new[] { "BKPF", "BSEG", "BSIS", "BSAS", "SKA1", "SKAT", "FAGLFLEXA", "FAGLFLEXT", "GLT0", "COSS", "COSP" }
                },

                // Oracle EBS
                ["OracleEBS"] = new Dictionary<string, string[]>
                {
                    ["AP"] = new[] { "AP_SUPPLIERS", "AP_SUPPLIER_SITES_ALL", "AP_INVOICES_ALL", "AP_INVOICE_LINES_ALL", "AP_INVOICE_DISTRIBUTIONS_ALL", "AP_CHECKS_ALL", "AP_INVOICE_PAYMENTS_ALL", "AP_PAYMENT_SCHEDULES_ALL", "AP_HOLDS_ALL", "AP_BATCHES_ALL" },
                    ["AR"] = new[] { "HZ_PARTIES", "HZ_CUST_ACCOUNTS", "HZ_CUST_ACCT_SITES_ALL", "RA_CUSTOMER_TRX_ALL", "RA_CUSTOMER_TRX_LINES_ALL", "AR_CASH_RECEIPTS_ALL", "AR_RECEIVABLE_APPLICATIONS_ALL", "AR_PAYMENT_SCHEDULES_ALL", "AR_ADJUSTMENTS_ALL" },
                    ["P2P"] = new[] { "PO_HEADERS_ALL", "PO_LINES_ALL", "PO_LINE_LOCATIONS_ALL", "PO_DISTRIBUTIONS_ALL", "PO_REQUISITION_HEADERS_ALL", "PO_REQUISITION_LINES_ALL", "RCV_SHIPMENT_HEADERS", "RCV_TRANSACTIONS", "AP_INVOICES_ALL", "AP_INVOICE_DISTRIBUTIONS_ALL", "AP_CHECKS_ALL" },
                    ["O2C"] = new[] { "OE_ORDER_HEADERS_ALL", "OE_ORDER_LINES_ALL", "OE_ORDER_HOLDS_ALL", "WSH_DELIVERY_DETAILS", "WSH_NEW_DELIVERIES", "WSH_DELIVERY_ASSIGNMENTS", "RA_CUSTOMER_TRX_ALL", "RA_CUSTOMER_TRX_LINES_ALL", "AR_CASH_RECEIPTS_ALL" },
                    ["GL"] = new[] { "GL_JE_HEADERS", "GL_JE_LINES", "GL_JE_BATCHES", "GL_BALANCES", "GL_CODE_COMBINATIONS", "GL_PERIODS", "GL_INTERFACE", "GL_IMPORT_REFERENCES" }
                },

                // Oracle NetSuite
                ["NetSuite"] = new Dictionary<string, string[]>
                {
                    ["AP"] = new[] { "transaction", "vendor", "vendorbill", "vendorpayment", "vendorcredit", "transactionline", "accountingperiod", "subsidiary", "currency" },
                    ["AR"] = new[] { "transaction", "customer", "invoice", "customerpayment", "creditmemo", "transactionline", "accountingperiod", "subsidiary", "currency" },
                    ["P2P"] = new[] { "transaction", "vendor", "purchaseorder", "itemreceipt", "vendorbill", "vendorpayment", "transactionline", "item", "location", "subsidiary" },
                    ["O2C"] = new[] { "transaction", "customer", "salesorder", "itemfulfillment", "invoice", "customerpayment", "transactionline", "item", "location", "subsidiary" },
                    ["GL"] = new[] { "transaction", "journalentry", "account", "accountingperiod", "transactionline", "subsidiary", "department", "class", "location" }
                },

                // JD Edwards
                ["JDEdwards"] = new Dictionary<string, string[]>
                {
                    ["AP"] = new[] { "F0401", "F0411", "F0413", "F0414", "F0413Z1", "F04572", "F04573", "F0411Z1" },
                    ["AR"] = new[] { "F0301", "F03B11", "F03B13", "F03B14", "F03B13Z1", "F03B572", "F03B573" },
                    ["P2P"] = new[] { "F4301", "F4311", "F43121", "F4312", "F0411", "F0401", "F4101", "F4102" },
                    ["O2C"] = new[] { "F4201", "F4211", "F42119", "F4215", "F03B11", "F0301", "F4101", "F4102" },
                    ["GL"] = new[] { "F0911", "F0902", "F0901", "F0006", "F0009", "F0010", "F0025" }
                },

                // Infor ERP (formerly Baan/ln)
                ["Infor"] = new Dictionary<string, string[]>
                {
                    ["AP"] = new[] { "tfacp100", "tfacp200", "tfacp201", "tfacp210", "tcmcs010", "tccom100", "tccom130" },
                    ["AR"] = new[] { "tfacr100", "tfacr200", "tfacr201", "tfacr210", "tcmcs010", "tccom100", "tccom130" },
                    ["P2P"] = new[] { "tdpur400", "tdpur401", "tdpur402", "whinh100", "whinh110", "tfacp100", "tfacp200" },
                    ["O2C"] = new[] { "tdsls400", "tdsls401", "tdsls402", "whinh200", "whinh210", "tfacr100", "tfacr200" },
                    ["GL"] = new[] { "tfgld100", "tfgld200", "tfgld106", "tfgld107", "tcmcs010", "tcmcs065" }
                }
            };

        /// <summary>
        /// System name aliases for normalization.
        /// </summary>
        public static readonly IReadOnlyDictionary<string, string> SystemAliases = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            // Dynamics AX
            ["dynamics"] = "DynamicsAX",
            ["dynamics ax"] = "DynamicsAX",
            ["dynamicsax"] = "DynamicsAX",
            ["ax"] = "DynamicsAX",
            ["axapta"] = "DynamicsAX",
            ["dynamics 365"] = "DynamicsAX",
            ["d365"] = "DynamicsAX",
            ["d365fo"] = "DynamicsAX",
            ["d365 f&o"] = "DynamicsAX",
            ["finance and operations"] = "DynamicsAX",

            // SAP
            ["sap"] = "SAP",
            ["sap ecc"] = "SAP",
            ["sap r/3"] = "SAP",
            ["s/4hana"] = "SAP",
            ["s4hana"] = "SAP",
            ["sap hana"] = "SAP",

            // Oracle EBS
            ["oracle"] = "OracleEBS",
            ["oracle ebs"] = "OracleEBS",
            ["e-business suite"] = "OracleEBS",
            ["oracle apps"] = "OracleEBS",
            ["oracle applications"] = "OracleEBS",
            ["ebs"] = "OracleEBS",

            // NetSuite
            ["netsuite"] = "NetSuite",
            ["oracle netsuite"] = "NetSuite",
            ["ns"] = "NetSuite",

            // JD Edwards
            ["jde"] = "JDEdwards",
            ["jd edwards"] = "JDEdwards",
            ["jdedwards"] = "JDEdwards",
            ["j.d. edwards"] = "JDEdwards",
            ["peoplesoft"] = "JDEdwards",
            ["world"] = "JDEdwards",
            ["oneworld"] = "JDEdwards",

            // Infor (formerly Baan)
            ["infor"] = "Infor",
            ["infor ln"] = "Infor",
            ["baan"] = "Infor",
            ["infor baan"] = "Infor",
            ["infor m3"] = "Infor"
        };

        #endregion

        #region Process Decomposition

        /// <summary>
        /// Indicator tables that suggest a particular ERP system is deployed.
        /// </summary>
        public static readonly IReadOnlyDictionary<string, string[]> SystemIndicators = new Dictionary<string, string[]>
        {
            ["DynamicsAX"] = new[] { "VendTable", "CustTable", "SalesTable", "PurchTable", "LedgerJournalTable" },
            ["SAP"] = new[] { "LFA1", "KNA1", "BKPF", "VBAK", "EKKO", "MARA" },
            ["OracleEBS"] = new[] { "AP_INVOICES_ALL", "PO_HEADERS_ALL", "OE_ORDER_HEADERS_ALL", "AR_CASH_RECEIPTS_ALL" },
            ["NetSuite"] = new[] { "transaction", "transactionline", "customer", "vendor", "item" },
            ["JDEdwards"] = new[] { "F0411", "F4201", "F4301", "F0911", "F0101" },
            ["Infor"] = new[] { "tfacp100", "tdpur400", "tdsls400", "tfgld100" }
        };

        /// <summary>
        /// Naming pattern indicators for each ERP system.
        /// </summary>
        public static readonly IReadOnlyDictionary<string, string[]> NamingPatterns = new Dictionary<string, string[]>
        {
            ["DynamicsAX"] = new[] { "Vend", "Cust", "Purch", "Sales", "Jour", "Trans" },
            ["SAP"] = new[] { "^[A-Z]{4}$", "^BS[A-Z]{2}$", "^LF[A-Z0-9]{2}$" },
            ["OracleEBS"] = new[] { "^AP_", "^AR_", "^PO_", "^OE_", "_ALL$" },
            ["NetSuite"] = new[] { "^[a-z]+$" },
            ["JDEdwards"] = new[] { "^F\\d{4,5}$" },
            ["Infor"] = new[] { "^t[a-z]{4}\\d{3}$" }
        };

        /// <summary>
        /// Maps process names/aliases to their standard codes.
        /// </summary>
        public static readonly IReadOnlyDictionary<string, string> ProcessAliases = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            // Accounts Payable
            ["accounts payable"] = "AP",
            ["ap"] = "AP",
            ["vendor"] = "AP",
            ["vendors"] = "AP",
            ["vendor bills"] = "AP",
            ["vendor invoices"] = "AP",
            ["payables"] = "AP",
            ["supplier"] = "AP",
            ["suppliers"] = "AP",

            // Accounts Receivable
            ["accounts receivable"] = "AR",
            ["ar"] = "AR",
            ["customer"] = "AR",
            ["customers"] = "AR",
            ["customer invoices"] = "AR",
            ["receivables"] = "AR",
            ["collections"] = "AR",

            // Purchase to Pay
            ["purchase to pay"] = "P2P",
            ["purchase-to-pay"] = "P2P",
            ["p2p"] = "P2P",
            ["procure to pay"] = "P2P",
            ["procure-to-pay"] = "P2P",
            ["procurement"] = "P2P",
            ["purchasing"] = "P2P",
            ["purchase orders"] = "P2P",
            ["po"] = "P2P",

            // Order to Cash
            ["order to cash"] = "O2C",
            ["order-to-cash"] = "O2C",
            ["o2c"] = "O2C",
            ["otc"] = "O2C",
            ["sales"] = "O2C",
            ["sales orders"] = "O2C",
            ["so"] = "O2C",
            ["quote to cash"] = "O2C",
            ["quote-to-cash"] = "O2C",

            // General Ledger
            ["general ledger"] = "GL",
            ["gl"] = "GL",
            ["ledger"] = "GL",
            ["journal entries"] = "GL",
            ["journals"] = "GL",
            ["financials"] = "GL",
            ["accounting"] = "GL"
        };

        #endregion

        #region Helper Methods

        /// <summary>
        /// Normalize a system name to its standard form.
        /// </summary>
        public static string NormalizeSystem(string systemName)
        {
            // Null, empty or whitespace-only input returns null instead of throwing. The same null
            // also means "not recognised" at the end of the method, so callers cannot tell the two
            // cases apart and must null-check the result either way.
            if (string.IsNullOrWhiteSpace(systemName))
                return null;

            // Trimming lets " SAP " match. The canonical-key check that follows uses the outer
            // dictionary's default case-sensitive comparer, so only exact names such as "SAP" pass
            // it. Input like "DYNAMICSAX" fails that check and is resolved by the case-insensitive
            // alias table instead, where "dynamicsax" maps to "DynamicsAX". Likewise, "Dynamics
            // 365" maps to "DynamicsAX" and "s4hana" maps to "SAP".
            var trimmed = systemName.Trim();

            // Check if it's already a valid system name
            if (TablesBySystemAndProcess.ContainsKey(trimmed))
                return trimmed;

            // Check aliases
            if (SystemAliases.TryGetValue(trimmed, out var normalized))
                return normalized;

            // An alias key must equal the whole trimmed string, ignoring only case. Partial or
            // reworded names such as "SAP S/4" therefore match neither table and end up here as
            // null.
            return null;
        }

        /// <summary>
        /// Normalize a process name to its standard code.
        /// </summary>
        public static string NormalizeProcess(string processName)
        {
            // Follows the same contract as NormalizeSystem: blank input returns null, and so does
            // unrecognised input.
            if (string.IsNullOrWhiteSpace(processName))
                return null;

            // Only surrounding whitespace is removed. Inner spacing and punctuation must match an
            // alias key exactly, so "purchase  to pay" with two spaces is not found.
            var trimmed = processName.Trim();

            // Check if it's already a valid process code
            var upperName = trimmed.ToUpperInvariant();
            // Codes match in any case because the name is upper-cased first, and the upper-cased
            // form is returned. For example, "p2p" returns "P2P", which matches the inner
            // dictionary keys. This list must stay in step with GetSupportedProcesses,
            // GetProcessDescription and the inner keys of TablesBySystemAndProcess. Aliases such
            // as "ap" are caught here before the alias table is consulted.
            if (new[] { "AP", "AR", "P2P", "O2C", "GL" }.Contains(upperName))
                return upperName;

            // Check aliases
            if (ProcessAliases.TryGetValue(trimmed, out var normalized))
                return normalized;

            // Reached for names that are neither a code nor an exact alias. For example, "procure
            // to pay" resolves to "P2P" above, but the singular "purchase order" lands here and
            // returns null.
            return null;
        }

        /// <summary>
        /// Get the standard tables for a system and process.
        /// </summary>
        public static string[] GetTables(string system, string process)
        {
            // No normalization happens here. Both arguments must already be canonical, and a blank
            // argument on either side short-circuits to null.
            if (string.IsNullOrWhiteSpace(system) || string.IsNullOrWhiteSpace(process))
                return null;

            // The outer dictionary uses the default case-sensitive comparer, so "sap" or "oracle"
            // returns null. Pass the result of NormalizeSystem rather than user text.
            if (!TablesBySystemAndProcess.TryGetValue(system, out var processTables))
                return null;

            // The inner dictionaries are also case-sensitive, so "p2p" misses while "P2P" hits.
            // NormalizeProcess always returns the upper-case form that matches these keys.
            if (!processTables.TryGetValue(process, out var tables))
                return null;

            // For example, GetTables("SAP", "AR") yields seven names starting with KNA1. Tables
            // are shared across processes within a system, such as BKPF appearing under every SAP
            // process. Merging the results of several processes can therefore produce duplicates
            // unless the caller removes them.
            return tables;
        }

        /// <summary>
        /// Get all supported systems.
        /// </summary>
        public static IEnumerable<string> GetSupportedSystems()
        {
            // Exposes the dictionary's key collection directly. These six names are the only
            // values NormalizeSystem can return and the only system keys GetTables and
            // GetNamingConventionDescription recognise. Callers should not rely on any particular
            // enumeration order.
            return TablesBySystemAndProcess.Keys;
        }

        /// <summary>
        /// Get all supported processes.
        /// </summary>
        public static IEnumerable<string> GetSupportedProcesses()
        {
            // A new array is created on each call. Its five codes must match the inner keys of
            // every system in TablesBySystemAndProcess, or GetTables will return null for a code
            // listed here.
            return new[] { "AP", "AR", "P2P", "O2C", "GL" };
        }

        /// <summary>
        /// Get process description.
        /// </summary>
        public static string GetProcessDescription(string processCode)
        {
            // The match is exact and case-sensitive. Any other value, including lowercase "ap",
            // falls to the discard arm and is returned unchanged. A null argument also reaches
            // that arm, so null comes back as null rather than causing an exception.
            return processCode switch
            {
                "AP" => "Accounts Payable",
                "AR" => "Accounts Receivable",
                "P2P" => "Purchase-to-Pay",
                "O2C" => "Order-to-Cash",
                "GL" => "General Ledger",
                _ => processCode
            };
        }

        /// <summary>
        /// Get naming convention description for a system.
        /// </summary>
        public static string GetNamingConventionDescription(string system)
        {
            // Matches only the canonical system names, so an alias such as "sap" or "d365" gets
            // "Unknown naming convention". Normalize the name first. This text is kept separately
            // from the NamingPatterns regex table, so changing one does not update the other.
            return system switch
            {
                "DynamicsAX" => "Vend- prefix for vendor/AP, Cust- prefix for customer/AR, -Jour suffix for journals, -Trans for transactions",
                "SAP" => "4-character codes, B- prefix for accounting, LF- for vendors, KN- for customers, VB- for sales, EK- for purchasing",
                "OracleEBS" => "Module prefix (AP_, AR_, PO_, OE_), _ALL suffix for multi-org tables",
                "NetSuite" => "Single 'transaction' table with type column filter, record types use CamelCase",
                "JDEdwards" => "F followed by 4-5 digit module codes (F0411=AP invoices, F4201=sales orders)",
                "Infor" => "Module prefix codes (tfacp=AP, tdpur=purchasing, tdsls=sales)",
                _ => "Unknown naming convention"
            };
        }

        #endregion
    }
}
