/*
 * Builds the enrichment notebook for a procurement event log as one ordered list of operators,
 * returned to the caller. It first adds the general cleanup and ordering steps, then turns
 * purchase order line event values into case attributes, converts amounts to the log's base
 * currency, and adds derived checks, change counts, differences, durations and resource
 * attributes. Many later operators name, as their inputs, attributes that earlier operators name
 * as outputs, so the order of the entries below follows those links. For example,
 * TotalLineValue_ActivityBase is an output of a currency conversion and an input to the price
 * 3-way match. The log is read only to check columns and base currency and is passed to the helper
 * calls.
 */
using valdetor.Engine.DatasetOperators.Attribute;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Enrichment;
using valdetor.Engine.Enrichment.Operators.Case.Attribute;
using valdetor.Engine.Enrichment.TimeZone;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Standards.Procurement;
using valdetor.Engine.Types;

namespace valdetor.Engine.DatasetOperators.Standards
{
	public class DatasetOperatorNotebookGeneratorProcurement : BaseDatasetOperatorNotebookGenerator
	{
		public override ValdetorEnrichmentNotebook GetNotebook(SuperLog log)
		{
			ValdetorEnrichmentNotebook notebook = new ValdetorEnrichmentNotebook(602);


			// A null log gives back the notebook before this method adds any operator, so callers
			// still get a usable object.
			if (log == null)
			{
				return notebook;
			}

			notebook.AddNewOperator(new OperatorTrimAllStringAttributes());
			notebook.AddNewOperator(new OperatorCorrectTimeZone());

			// The process name given here is the same procurement label the log-specific steps
			// below are built around.
			notebook.AddNewOperator(new OperatorSetExpectedOrder()
			{
				ProcessName = "Procurement"
			});

			// Create and update events of a purchase order line are the events whose values become
			// case attributes. Every conversion below uses Last selection, so a line that is
			// updated takes the values of its newest create or update event.
			string[] createAndUpdate = 
			{
				ProcurementStandardActivities.CreatePurchaseOrderLine.Name,
				ProcurementStandardActivities.UpdatePurchaseOrderLine.Name
			};

			// Only this conversion checks for its column first. The calls that follow run whether
			// or not their source columns exist.
			if (log.EventTable.HasColumn("PurchaseOrderId"))
			{
				notebook.ConvertToCaseAttribute(log, "PurchaseOrderId", createAndUpdate, EventSelectionType.Last, true);
			}

			notebook.RenameAndCreateCaseAttribute(log, ProcurementStandardAttributes.ExtractionVersion, createAndUpdate, EventSelectionType.Last, true);
			// Later entries use both the plain names (TotalLineValue, Currency, Quantity,
			// ItemCost) and the _Activity names. Renaming or dropping either form breaks the
			// operators that look them up.
			notebook.RenameAndCreateCaseAttribute(log, "Vendor", "Vendor_Activity", createAndUpdate, EventSelectionType.Last, true);
			notebook.RenameAndCreateCaseAttribute(log, "ItemName", "ItemName_Activity", createAndUpdate, EventSelectionType.Last, true);
			notebook.RenameAndCreateCaseAttribute(log, "Currency", "Currency_Activity", createAndUpdate, EventSelectionType.Last, true);
			notebook.RenameAndCreateCaseAttribute(log, "Quantity", "Quantity_Activity", createAndUpdate, EventSelectionType.Last, true);
			notebook.RenameAndCreateCaseAttribute(log, "TotalLineValue", "TotalLineValue_Activity", createAndUpdate, EventSelectionType.Last, true);
			notebook.RenameAndCreateCaseAttribute(log, "IsDeleted", "IsDeleted_Activity", createAndUpdate, EventSelectionType.Last, true);
			notebook.RenameAndCreateCaseAttribute(log, "ItemCost", "ItemCost_Activity", createAndUpdate, EventSelectionType.Last, true);

			// Each conversion pairs a value with the currency of the same level: plain names with
			// Currency, _Activity names with Currency_Activity. The four produce the ...Base
			// attributes, and log.BaseCurrency sets the target currency.
			notebook.AddNewOperatorIfNotAlreadyThere(log, new OperatorConvertCurrencyToBaseAttribute()
			{
				AttributeName = "TotalLineValue",
				CurrencyAttributeName = "Currency",
				NewCurrency = log.BaseCurrency,
				NewAttributeName = "TotalLineValueBase",
				NewAttributeDescription = "Total PO line value in base currency. (Note: calculated only when not found in the system.)"
			});

			notebook.AddNewOperatorIfNotAlreadyThere(log, new OperatorConvertCurrencyToBaseAttribute()
			{
				AttributeName = "TotalLineValue_Activity",
				CurrencyAttributeName = "Currency_Activity",
				NewCurrency = log.BaseCurrency,
				NewAttributeName = "TotalLineValue_ActivityBase",
				NewAttributeDescription = "Total PO line value in base currency. (Note: calculated only when not found in the system.)"
			});

			notebook.AddNewOperatorIfNotAlreadyThere(log, new OperatorConvertCurrencyToBaseAttribute()
			{
				AttributeName = "ItemCost",
				CurrencyAttributeName = "Currency",
				NewCurrency = log.BaseCurrency,
				NewAttributeName = "ItemCostBase",
				NewAttributeDescription = "Item cost in base currency."
			});

			notebook.AddNewOperatorIfNotAlreadyThere(log, new OperatorConvertCurrencyToBaseAttribute()
			{
				AttributeName = "ItemCost_Activity",
				CurrencyAttributeName = "Currency_Activity",
				NewCurrency = log.BaseCurrency,
				NewAttributeName = "ItemCost_ActivityBase",
				NewAttributeDescription = "Item cost in base currency. This is the original activity attribute, because the Item cost can change during through out the purchase order process"
			});

			// The price 3-way match compares values of TotalLineValue_ActivityBase. It takes the
			// latest create or update value, the receive value, and the sum over posted invoice
			// lines. Its boolean output, HasWrongPrice, is an input to the OR operator below.
			notebook.AddNewOperatorIfNotAlreadyThere(log, new Operator3WayMatchAttributes()
			{
				Activity1 = ProcurementStandardActivities.CreatePurchaseOrderLine.Name,
				Activity1_Optional = ProcurementStandardActivities.UpdatePurchaseOrderLine.Name,
				CalculationMethod1 = CalculationMethod.Latest,
				Activity2 = ProcurementStandardActivities.ReceivePurchaseOrderLine.Name,
				Activity2_Optional = "",
				Activity3 = ProcurementStandardActivities.PostInvoiceLine.Name,
				Activity3_Optional = "",
				CalculationMethod3 = CalculationMethod.Sum,
				ValueAttributeName = "TotalLineValue_ActivityBase",
				NewAttributeName1 = "WrongCreatedPrice",
				NewAttributeName2 = "WrongReceivedPrice",
				NewAttributeName3 = "WrongPostedPrice",
				NewAttributeNameAll = "WrongPriceAllDifferent",
				NewAttributeNameBool = "HasWrongPrice",
				NewAttributeDescription1 = "",
				NewAttributeDescription2 = "",
				NewAttributeDescription3 = "",
				NewAttributeDescriptionAll = "",
				NewAttributeDescriptionBool = ""
			});

			// The quantity match works on Quantity_Activity and sums both the receipts and the
			// invoice posts. Two partial receipts of 3 and 2 are therefore compared as 5 against
			// the ordered quantity.
			notebook.AddNewOperatorIfNotAlreadyThere(log, new Operator3WayMatchAttributes()
			{
				Activity1 = ProcurementStandardActivities.CreatePurchaseOrderLine.Name,
				Activity1_Optional = ProcurementStandardActivities.UpdatePurchaseOrderLine.Name,
				CalculationMethod1 = CalculationMethod.Latest,
				Activity2 = ProcurementStandardActivities.ReceivePurchaseOrderLine.Name,
				Activity2_Optional = "",
				CalculationMethod2 = CalculationMethod.Sum,
				Activity3 = ProcurementStandardActivities.PostInvoiceLine.Name,
				Activity3_Optional = "",
				CalculationMethod3 = CalculationMethod.Sum,
				ValueAttributeName = "Quantity_Activity",
				NewAttributeName1 = "WrongCreatedQuantity",
				NewAttributeName2 = "WrongReceivedQuantity",
				NewAttributeName3 = "WrongPostedQuantity",
				NewAttributeNameAll = "WrongQuantityAllDifferent",
				NewAttributeNameBool = "HasWrongQuantity"
			});

			// Joins the boolean outputs of the two 3-way matches into one case flag. Renaming
			// either output above means updating this list too.
			notebook.AddNewOperatorIfNotAlreadyThere(log, new OperatorOrCaseAtributes()
			{
				AttributeNames = new string[]
					{
					"HasWrongPrice",
					"HasWrongQuantity"
				},
				NewAttributeName = "HasWrongPriceOrQuantity"
			});

			// Each change-count entry writes one event attribute and one case attribute. The event
			// attributes (PriceChange, QuantityChange, ItemChange) feed the OR operator. The case
			// counts (PriceChanges, QuantityChanges, ItemChanges) feed the sum further down.
			notebook.AddNewOperatorIfNotAlreadyThere(log, new OperatorAtributeChangeCountAttribute()
			{
				Activity = ProcurementStandardActivities.CreatePurchaseOrderLine.Name,
				Activity_Optional = ProcurementStandardActivities.UpdatePurchaseOrderLine.Name,
				AttributeName = "TotalLineValue_Activity",
				NewEventAttributeName = "PriceChange",
				NewCaseAttributeName = "PriceChanges"
			});

			notebook.AddNewOperatorIfNotAlreadyThere(log, new OperatorAtributeChangeCountAttribute()
			{
				Activity = ProcurementStandardActivities.CreatePurchaseOrderLine.Name,
				Activity_Optional = ProcurementStandardActivities.UpdatePurchaseOrderLine.Name,
				AttributeName = "Quantity_Activity",
				NewEventAttributeName = "QuantityChange",
				NewCaseAttributeName = "QuantityChanges"
			});

			notebook.AddNewOperatorIfNotAlreadyThere(log, new OperatorAtributeChangeCountAttribute()
			{
				Activity = ProcurementStandardActivities.CreatePurchaseOrderLine.Name,
				Activity_Optional = ProcurementStandardActivities.UpdatePurchaseOrderLine.Name,
				AttributeName = "ItemName_Activity",
				NewEventAttributeName = "ItemChange",
				NewCaseAttributeName = "ItemChanges"
			});

			// Its output, Change, is the attribute the categorization operator reads through
			// IsChangeAttributeName.
			notebook.AddNewOperatorIfNotAlreadyThere(log, new OperatorOrEventAtributes()
			{
				AttributeNames = new string[]
					{
					"PriceChange",
					"QuantityChange",
					"ItemChange"
				},
				NewAttributeName = "Change"
			});

			// The update activity is listed apart from the other process activities. Change is the
			// attribute that marks a change.
			notebook.AddNewOperatorIfNotAlreadyThere(log, new OperatorUpdateCategorization
			{
				ActivityNames = new string[]
					{
					ProcurementStandardActivities.CreatePurchaseOrderLine.Name,
					ProcurementStandardActivities.ReceivePurchaseOrderLine.Name,
					ProcurementStandardActivities.VendorInvoiceLine.Name,
					ProcurementStandardActivities.PostInvoiceLine.Name
				},
				UpdateActivityNames = new string[]
					{
					ProcurementStandardActivities.UpdatePurchaseOrderLine.Name
				},
				IsChangeAttributeName = "Change",
				NewAttributeName = "ChangeCategory"
			});

			// Adds up the three case-level change counts into TotalChanges.
			notebook.AddNewOperatorIfNotAlreadyThere(log, new OperatorAddCaseAtributes()
			{
				AttributeNames = new string[]
					{
					"PriceChanges",
					"QuantityChanges",
					"ItemChanges"
				},
				NewAttributeName = "TotalChanges"
			});

			// Both difference operators read the create and update events. This one works on the
			// base-currency line value, so the amounts are comparable across currencies.
			notebook.AddNewOperatorIfNotAlreadyThere(log, new OperatorCaseValueDifferenceAttribute()
			{
				ValueAttributeName = "TotalLineValue_ActivityBase",
				Activities = new string[]
					{
					ProcurementStandardActivities.CreatePurchaseOrderLine.Name,
					ProcurementStandardActivities.UpdatePurchaseOrderLine.Name
				},
				NewAttributeName = "PriceDifference"
			});

			notebook.AddNewOperatorIfNotAlreadyThere(log, new OperatorCaseValueDifferenceAttribute()
			{
				ValueAttributeName = "Quantity_Activity",
				Activities = new string[]
					{
					ProcurementStandardActivities.CreatePurchaseOrderLine.Name,
					ProcurementStandardActivities.UpdatePurchaseOrderLine.Name
				},
				NewAttributeName = "QuantityDifference"
			});

			// Measures from the first create event to the last receive event. A line with several
			// receipts is timed up to its final receipt.
			notebook.AddNewOperatorIfNotAlreadyThere(log, new OperatorActivityToActivityDurationAttribute()
			{
				ActivityFirst = ProcurementStandardActivities.CreatePurchaseOrderLine.Name,
				SelectionOrderFirst = SelectionOrder.First,
				ActivityLast = ProcurementStandardActivities.ReceivePurchaseOrderLine.Name,
				SelectionOrderLast = SelectionOrder.Last,
				NewAttributeName = "CreateToReceive"
			});

			// Measures from the first vendor invoice line to the last posted invoice line.
			notebook.AddNewOperatorIfNotAlreadyThere(log, new OperatorActivityToActivityDurationAttribute()
			{
				ActivityFirst = ProcurementStandardActivities.VendorInvoiceLine.Name,
				SelectionOrderFirst = SelectionOrder.First,
				ActivityLast = ProcurementStandardActivities.PostInvoiceLine.Name,
				SelectionOrderLast = SelectionOrder.Last,
				NewAttributeName = "VendorInvoiceToPostInvoice"
			});

			// These three are added with AddNewOperator, like the opening steps, rather than the
			// IfNotAlreadyThere form that takes the log.
			notebook.AddNewOperator(new HideAttribute() { AttributeName = "ExpectedOrder" });
			notebook.AddNewOperator(new HideAttribute() { AttributeName = "valdetorVersion" });
			notebook.AddNewOperator(new HideAttribute() { AttributeName = "valdetorSourceSolution" });

			// Copies the Resource column of the first matching event into a derived case
			// attribute. SelectLatestEventIfSpecificsAreNull is false, so no fallback event is
			// configured for cases without that activity.
			notebook.AddNewOperator(new CaseRepresentativeAttribute()
			{
				EventColumnName = "Resource",
				NewAttributeName = "PurchaseOrderLineCreatedBy",
				CaseRepresentativeActivityNames = new string[] { ProcurementStandardActivities.CreatePurchaseOrderLine.Name },
				CaseRepresentativeEventSelection = EventSelectionType.First,
				SelectLatestEventIfSpecificsAreNull = false,
				DerivedAttribute = true
			});

			notebook.AddNewOperator(new CaseRepresentativeAttribute()
			{
				EventColumnName = "Resource",
				NewAttributeName = "PurchaseOrderLineReceivedBy",
				CaseRepresentativeActivityNames = new string[] { ProcurementStandardActivities.ReceivePurchaseOrderLine.Name },
				CaseRepresentativeEventSelection = EventSelectionType.First,
				SelectLatestEventIfSpecificsAreNull = false,
				DerivedAttribute = true
			});

			notebook.AddNewOperator(new CaseRepresentativeAttribute()
			{
				EventColumnName = "Resource",
				NewAttributeName = "InvoicePostedBy",
				CaseRepresentativeActivityNames = new string[] { ProcurementStandardActivities.PostInvoiceLine.Name },
				CaseRepresentativeEventSelection = EventSelectionType.First,
				SelectLatestEventIfSpecificsAreNull = false,
				DerivedAttribute = true
			});

			// Sums Quantity_Activity over receive events, rounded to 2 decimals, with 0 when a
			// case has no receipt. Receipts of 3 and 2.5 give 5.50.
			notebook.AddNewOperatorIfNotAlreadyThere(log, new OperatorSumActivityValues()
			{
				ColumnName = "Quantity_Activity",
				ActivityName = ProcurementStandardActivities.ReceivePurchaseOrderLine.Name,
				DefaultValueIfActivityDoesNotExist = 0,
				NumberOfDecimals = 2,
				NewAttributeName = ProcurementStandardAttributes.ReceivedQuantity,
			});

			// Divides the received quantity from the previous entry by the case-level Quantity.
			// That is why the sum must come earlier in the list.
			notebook.AddNewOperatorIfNotAlreadyThere(log, new OperatorCasePercentAttributes()
			{
				NumeratorColumnName = ProcurementStandardAttributes.ReceivedQuantity,
				DenominatorColumnName = "Quantity",
				NumberOfDecimals = 2,
				NewAttributeName = ProcurementStandardAttributes.ReceivedPercent
			});

			// Multiplies Quantity_Activity by ItemCost_Activity and compares the product with
			// TotalLineValue_Activity. For example, 4 × 2.50 = 10.00 is checked against the
			// recorded line value.
			notebook.AddNewOperatorIfNotAlreadyThere(log, new OperatorCompareAttributesWithCalculation
			{ 
				Operator1ColumnName = "Quantity_Activity",
				Operator2ColumnName = "ItemCost_Activity",
				OperatorationType = OperatorationTypeEnum.Multiply,
				ResultColumnName = "TotalLineValue_Activity",
				NewAttributeName = ProcurementStandardAttributes.TotalLineValueDifference
			});

			// The notebook only holds the operator list here. Running it is left to the caller.
			return notebook;
		}
	}
}
