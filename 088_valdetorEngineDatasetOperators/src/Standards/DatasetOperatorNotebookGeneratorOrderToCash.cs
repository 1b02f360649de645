/*
 * Builds the order-to-cash enrichment notebook, a list of operators that later tidies a log and
 * derives order-line attributes from it. GetNotebook appends operators in a fixed sequence:
 * cleanup and typing, case attributes taken from sales-order-line events, derived activities,
 * derived attributes, then hiding and display setup. Many derived operators read attributes that
 * an earlier operator in the same sequence creates, so the order of calls carries the
 * dependencies. The SuperLog is only inspected while building, to choose optional operators and to
 * supply the base currency.
 */
using valdetor.Engine.DatasetOperators.Activity;
using valdetor.Engine.DatasetOperators.Attribute;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Enrichment;
using valdetor.Engine.Enrichment.Operators.Case.Attribute;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Standards;
using valdetor.Engine.Standards.OrderToCash;
using valdetor.Engine.SuperMath;
using valdetor.Engine.Types;

namespace valdetor.Engine.DatasetOperators.Standards
{
	/// <summary>
	/// Order-to-cash generator: overrides GetNotebook and keeps every helper static, so no instance
	/// state is shared between calls.
	/// </summary>
	public class DatasetOperatorNotebookGeneratorOrderToCash : BaseDatasetOperatorNotebookGenerator
	{
		/// <summary>
		/// Returns an empty notebook, created with only its number, when log is null; otherwise it
		/// fills the notebook in a fixed order because later operators name attributes produced by
		/// earlier ones.
		/// </summary>
		public override ValdetorEnrichmentNotebook GetNotebook(SuperLog log)
		{
			// The number is passed straight to the notebook constructor and has no other use here.
			const int datasetOperatorNotebookNumber = 212;
			var GeneratedNotebook = new ValdetorEnrichmentNotebook(datasetOperatorNotebookNumber);

			if (log == null)
				return GeneratedNotebook;

			// Cleanup and typing operators come first, so every case attribute and derived value
			// below works on trimmed, time-zone-corrected values with converted data types.
			GeneratedNotebook.AddNewOperator(new OperatorTrimAllStringAttributes());
			GeneratedNotebook.AddNewOperator(new Engine.Enrichment.TimeZone.OperatorCorrectTimeZone());
			GeneratedNotebook.AddNewOperator(new OperatorSetExpectedOrder { ProcessName = "OrderToCash" });
			GeneratedNotebook.AddNewOperator(new OperatorConvertColumnsToProperDataTypeIfPossible { ProcessName = "OrderToCash", StandardAttributes = new OrderToCashStandardAttributes() });
			// Two source activities for case attributes; each attribute is copied from the last of
			// these events, so an update event's value takes precedence over the create event's
			// when it comes later.
			var option1Activities = new[] {
				$"{OrderToCashStandardActivities.CreateSalesOrderLine.Name}",
				$"{OrderToCashStandardActivities.UpdateSalesOrderLine.Name}"
			};
			// Mandatory attributes are set up before recommended ones; both must come before the
			// derived steps, which read values such as Quantity, Currency and TotalLineValue at
			// case level.
			SetCaseRepresentativeMandatoryAttributes(log, GeneratedNotebook, option1Activities);
			SetCaseRepresentativeRecommendedAttributes(log, GeneratedNotebook, option1Activities);

			// Derived activities are added before derived attributes, but none of the attributes
			// below reads the two missed-deadline activities by name.
			AddDerivedActivities(log, GeneratedNotebook);
			AddDerivedAttributes(log, GeneratedNotebook);
			// Runs after all derived operators are added, so it sees the complete notebook for the
			// standard attribute type.
			StandardDatasetOperatorFactory.HideRequiredAttributes(GeneratedNotebook, typeof(OrderToCashStandardAttributes));

			// Display-name setup is the final operator, placed after all attributes that it might
			// label have been defined.
			GeneratedNotebook.AddNewOperator(new OperatorAttributeSetDisplayNamesEtc(new OrderToCashStandardAttributes()));
			return GeneratedNotebook;
		}

		/// <summary>
		/// Adds synthetic activities: line-update expansion only when the log has update events,
		/// and two missed-deadline checks that are always added.
		/// </summary>
		private static void AddDerivedActivities(SuperLog log, ValdetorEnrichmentNotebook datasetOperatorNotebook)
		{
			// Checks the incoming log's case view, so a log with no UpdateSalesOrderLine events
			// gets no update-expansion operator.
			if (log.CaseView.DoesActivityExist(OrderToCashStandardActivities.UpdateSalesOrderLine.Name))
				datasetOperatorNotebook.AddNewOperator(new OperatorAddOrderToCashLineActivitiesForUpdates());

			// Compares the last estimated-shipping-date event value with the last
			// ShipSalesOrderLine event; UseCurrentDate is set on both deadline operators, and the
			// new activity takes the standard name, display name and expected order.
			datasetOperatorNotebook.AddNewOperator(new OperatorAddMissedDeadlineActivity()
			{
				DeadlineActivityAttributeName = OrderToCashStandardAttributes.EstimatedShippingDate.EventName,
				DeadlineActivityFirstOrLast = FirstOrLastEnum.Last,
				ExecutionActivityName = OrderToCashStandardActivities.ShipSalesOrderLine.Name,
				ExecutionActivityFirstOrLast = FirstOrLastEnum.Last,
				NewActivityName = OrderToCashStandardActivities.MissedShippingDate.Name,
				NewActivityDisplayName = OrderToCashStandardActivities.MissedShippingDate.DisplayName,
				NewExpectedOrder = OrderToCashStandardActivities.MissedShippingDate.ExpectedOrder,
				UseCurrentDate = true,
			});

			// The same pattern for payment: the deadline is the last DueDate event value and
			// execution is the last ClearInvoice event.
			datasetOperatorNotebook.AddNewOperator(new OperatorAddMissedDeadlineActivity()
			{
				DeadlineActivityAttributeName = OrderToCashStandardAttributes.DueDate.EventName,
				DeadlineActivityFirstOrLast = FirstOrLastEnum.Last,
				ExecutionActivityName = OrderToCashStandardActivities.ClearInvoice.Name,
				ExecutionActivityFirstOrLast = FirstOrLastEnum.Last,
				NewActivityName = OrderToCashStandardActivities.InvoiceDueDateMissed.Name,
				NewActivityDisplayName = OrderToCashStandardActivities.InvoiceDueDateMissed.DisplayName,
				NewExpectedOrder = OrderToCashStandardActivities.InvoiceDueDateMissed.ExpectedOrder,
				UseCurrentDate = true,
			});
		}

		/// <summary>
		/// Adds case-level derived attributes; several form chains, so moving one operator above
		/// the one that creates its input would leave it reading a missing attribute.
		/// </summary>
		private static void AddDerivedAttributes(SuperLog log, ValdetorEnrichmentNotebook datasetOperatorNotebook)
		{
			// Converts ItemCost with the case Currency into log.BaseCurrency, so every line's
			// base-currency values share one currency taken from the log.
			datasetOperatorNotebook.AddNewOperatorIfNotAlreadyThere(log, new OperatorConvertCurrencyToBaseAttribute
			{
				AttributeName = OrderToCashStandardAttributes.ItemCost.Name,
				CurrencyAttributeName = OrderToCashStandardAttributes.Currency.Name,
				NewCurrency = log.BaseCurrency,
				NewAttributeName = OrderToCashStandardAttributes.ItemCostBase.Name,
				NewAttributeDescription = "Item cost in base currency.",
			});

			// The case-level TotalLineValueBase created here is the expected total for the
			// invoiced and cleared checks further down.
			datasetOperatorNotebook.AddNewOperatorIfNotAlreadyThere(log, new OperatorConvertCurrencyToBaseAttribute
			{
				AttributeName = OrderToCashStandardAttributes.TotalLineValue.Name,
				CurrencyAttributeName = OrderToCashStandardAttributes.Currency.Name,
				NewCurrency = log.BaseCurrency,
				NewAttributeName = OrderToCashStandardAttributes.TotalLineValueBase.Name,
				NewAttributeDescription = "Total line value in base currency.",
			});

			// Same conversion on the event-level columns (EventName variants); the event
			// TotalLineValueBase is what the invoice and clearing operators sum per activity.
			datasetOperatorNotebook.AddNewOperatorIfNotAlreadyThere(log, new OperatorConvertCurrencyToBaseAttribute
			{
				AttributeName = OrderToCashStandardAttributes.TotalLineValue.EventName,
				CurrencyAttributeName = OrderToCashStandardAttributes.Currency.EventName,
				NewCurrency = log.BaseCurrency,
				NewAttributeName = OrderToCashStandardAttributes.TotalLineValueBase.EventName,
				NewAttributeDescription = "Total line value in base currency.",
			});

			// Sums the event Quantity over ShipSalesOrderLine events to two decimals, yielding
			// null when the case has no shipment; shipments of 3 and 4.5 give 7.5.
			datasetOperatorNotebook.AddNewOperatorIfNotAlreadyThere(log, new OperatorSumActivityValues
			{
				ActivityName = OrderToCashStandardActivities.ShipSalesOrderLine.Name,
				ColumnName = OrderToCashStandardAttributes.Quantity.EventName,
				DefaultValueIfActivityDoesNotExist = null,
				NumberOfDecimals = 2,
				NewAttributeName = OrderToCashStandardAttributes.ShippedQuantity.Name
			});

			// Divides ShippedQuantity from the step above by the case Quantity, to two decimals;
			// with 7.5 shipped of 10 ordered the operator works from 7.5 over 10.
			datasetOperatorNotebook.AddNewOperatorIfNotAlreadyThere(log, new OperatorCasePercentAttributes()
			{
				NumeratorColumnName = OrderToCashStandardAttributes.ShippedQuantity.Name,
				DenominatorColumnName = OrderToCashStandardAttributes.Quantity.Name,
				NumberOfDecimals = 2,
				NewAttributeName = OrderToCashStandardAttributes.ShippedPercent.Name,
			});

			// Categorises lines from the ShippedPercent just derived, with "Shipped" as the
			// category postfix.
			datasetOperatorNotebook.AddNewOperatorIfNotAlreadyThere(log, new OperatorShipmentCategory()
			{
				CategoryPostfix = "Shipped",
				PercentAttributeName = OrderToCashStandardAttributes.ShippedPercent.Name,
				NewAttributeName = OrderToCashStandardAttributes.ShipmentCategory.Name,
			});

			// Counts UpdateEstimatedDeliveryDate events into ExpectedDeliveryDateChanges.
			datasetOperatorNotebook.AddNewOperatorIfNotAlreadyThere(log, new Enrichment.OperatorCountActivities()
			{
				ActivityNames = new[] { OrderToCashStandardActivities.UpdateEstimatedDeliveryDate.Name },
				NewAttributeName = OrderToCashStandardAttributes.ExpectedDeliveryDateChanges.Name,
			});

			// Counts the same UpdateEstimatedDeliveryDate events as the step above, writing the
			// result to EstimatedDeliveryDateChanges.
			datasetOperatorNotebook.AddNewOperatorIfNotAlreadyThere(log, new Enrichment.OperatorCountActivities()
			{
				ActivityNames = new[] { OrderToCashStandardActivities.UpdateEstimatedDeliveryDate.Name },
				NewAttributeName = OrderToCashStandardAttributes.EstimatedDeliveryDateChanges.Name,
			});

			datasetOperatorNotebook.AddNewOperatorIfNotAlreadyThere(log, new Enrichment.OperatorCountActivities()
			{
				ActivityNames = new[] { OrderToCashStandardActivities.UpdateEstimatedShippingDate.Name },
				NewAttributeName = OrderToCashStandardAttributes.EstimatedShippingDateChanges.Name,
			});

			datasetOperatorNotebook.AddNewOperatorIfNotAlreadyThere(log, new Enrichment.OperatorCountActivities()
			{
				ActivityNames = new[] { OrderToCashStandardActivities.UpdateRequestedDeliveryDate.Name },
				NewAttributeName = OrderToCashStandardAttributes.RequestedDeliveryDateChanges.Name,
			});

			datasetOperatorNotebook.AddNewOperatorIfNotAlreadyThere(log, new Enrichment.OperatorCountActivities()
			{
				ActivityNames = new[] { OrderToCashStandardActivities.UpdateSalesOrderValue.Name },
				NewAttributeName = OrderToCashStandardAttributes.PriceChanges.Name,
			});

			datasetOperatorNotebook.AddNewOperatorIfNotAlreadyThere(log, new Enrichment.OperatorCountActivities()
			{
				ActivityNames = new[] { OrderToCashStandardActivities.UpdateSalesOrderQuantity.Name },
				NewAttributeName = OrderToCashStandardAttributes.QuantityChanges.Name,
			});

			datasetOperatorNotebook.AddNewOperatorIfNotAlreadyThere(log, new Enrichment.OperatorCountActivities()
			{
				ActivityNames = new[] { OrderToCashStandardActivities.UpdateSalesOrderItem.Name },
				NewAttributeName = OrderToCashStandardAttributes.ItemChanges.Name,
			});

			datasetOperatorNotebook.AddNewOperatorIfNotAlreadyThere(log, new Enrichment.OperatorCountActivities()
			{
				ActivityNames = new[] { OrderToCashStandardActivities.UpdateSalesOrderCurrency.Name },
				NewAttributeName = OrderToCashStandardAttributes.CurrencyChanges.Name,
			});

			// Counts all seven update activities together; a line with two quantity updates and
			// one price update gets 3.
			datasetOperatorNotebook.AddNewOperatorIfNotAlreadyThere(log, new Enrichment.OperatorCountActivities()
			{
				ActivityNames = new[] { OrderToCashStandardActivities.UpdateSalesOrderValue.Name,
					OrderToCashStandardActivities.UpdateSalesOrderQuantity.Name,
					OrderToCashStandardActivities.UpdateSalesOrderItem.Name,
					OrderToCashStandardActivities.UpdateSalesOrderCurrency.Name,
					OrderToCashStandardActivities.UpdateRequestedDeliveryDate.Name,
					OrderToCashStandardActivities.UpdateEstimatedDeliveryDate.Name,
					OrderToCashStandardActivities.UpdateEstimatedShippingDate.Name,
				},
				NewAttributeName = OrderToCashStandardAttributes.TotalChanges.Name,
			});

			// TouchlessSOLine depends on TotalChanges from the step above: a count of 0 matches
			// the Equal comparison, and any count of 1 or more does not.
			datasetOperatorNotebook.AddNewOperatorIfNotAlreadyThere(log, new OperatorCaseAttributeCompare()
			{
				ColumnName = OrderToCashStandardAttributes.TotalChanges.Name,
				CompareMethod = CompareMethodEnum.Equal,
				CompareValue = 0,
				NewAttributeName = OrderToCashStandardAttributes.TouchlessSOLine.Name,
			});

			// Works from the first and last TotalLineValue event values of a case, for example 100
			// on creation and 120 after an update.
			datasetOperatorNotebook.AddNewOperatorIfNotAlreadyThere(log, new OperatorCaseValueDifferenceFirstLastAttribute
			{
				ValueAttributeName = OrderToCashStandardAttributes.TotalLineValue.EventName,
				NewAttributeName = OrderToCashStandardAttributes.PriceDifference.Name
			});

			// Same first-to-last comparison for the event Quantity, giving QuantityDifference.
			datasetOperatorNotebook.AddNewOperatorIfNotAlreadyThere(log, new OperatorCaseValueDifferenceFirstLastAttribute
			{
				ValueAttributeName = OrderToCashStandardAttributes.Quantity.EventName,
				NewAttributeName = OrderToCashStandardAttributes.QuantityDifference.Name
			});

			datasetOperatorNotebook.AddNewOperatorIfNotAlreadyThere(log, new OperatorContainsActivity
			{
				ActivityName = OrderToCashStandardActivities.RejectSalesOrderLine.Name,
				NewAttributeName = OrderToCashStandardAttributes.IsRejectedSOLine.Name,
			});

			// Takes Resource from the first CreateSalesOrderLine event as a derived attribute;
			// with SelectLatestEventIfSpecificsAreNull false it does not fall back to the latest
			// event.
			datasetOperatorNotebook.AddNewOperatorIfNotAlreadyThere(log, new Enrichment.CaseRepresentativeAttribute()
			{
				CaseRepresentativeActivityNames = new[]
				{
					OrderToCashStandardActivities.CreateSalesOrderLine.Name,
				},
				EventColumnName = OrderToCashStandardAttributes.Resource.Name,
				CaseRepresentativeEventSelection = EventSelectionType.First,
				SelectLatestEventIfSpecificsAreNull = false,
				DerivedAttribute = true,
				NewAttributeName = OrderToCashStandardAttributes.SalesOrderLineCreatedBy.Name,
			});

			// From here on AddNewOperator is used without the log-aware variant. This operator
			// sums the event Quantity over ShipSalesOrderLine events against the case Quantity,
			// for example 4 and then 6 against 10.
			datasetOperatorNotebook.AddNewOperator(new OperatorFullyDoneDate
			{
				ExpectedCaseAttributeName = OrderToCashStandardAttributes.Quantity.Name,
				ActivityNameToSum = OrderToCashStandardActivities.ShipSalesOrderLine.Name,
				ActivityAttributeToSum = OrderToCashStandardAttributes.Quantity.EventName,
				NewAttributeName = OrderToCashStandardAttributes.FullyShippedDate.Name,
			});

			// Invoice completion compares the summed CreateInvoiceLine base values with the case
			// TotalLineValueBase, which depends on both currency conversions above.
			datasetOperatorNotebook.AddNewOperator(new OperatorFullyDoneDate
			{
				ExpectedCaseAttributeName = OrderToCashStandardAttributes.TotalLineValueBase.Name,
				ActivityNameToSum = OrderToCashStandardActivities.CreateInvoiceLine.Name,
				ActivityAttributeToSum = OrderToCashStandardAttributes.TotalLineValueBase.EventName,
				NewAttributeName = OrderToCashStandardAttributes.FullyInvoicedDate.Name,
			});

			// Clearing completion uses the same expected total, with ClearInvoice events as the
			// summed activity.
			datasetOperatorNotebook.AddNewOperator(new OperatorFullyDoneDate
			{
				ExpectedCaseAttributeName = OrderToCashStandardAttributes.TotalLineValueBase.Name,
				ActivityNameToSum = OrderToCashStandardActivities.ClearInvoice.Name,
				ActivityAttributeToSum = OrderToCashStandardAttributes.TotalLineValueBase.EventName,
				NewAttributeName = OrderToCashStandardAttributes.FullyClearedDate.Name,
			});

			// Uses the same inputs as the FullyClearedDate step but writes IsFullyCleared.
			datasetOperatorNotebook.AddNewOperator(new OperatorTrueIfFullyDone
			{
				ExpectedCaseAttributeName = OrderToCashStandardAttributes.TotalLineValueBase.Name,
				ActivityNameToSum = OrderToCashStandardActivities.ClearInvoice.Name,
				ActivityAttributeToSum = OrderToCashStandardAttributes.TotalLineValueBase.EventName,
				NewAttributeName = OrderToCashStandardAttributes.IsFullyCleared.Name,
			});

			// Measured in days from EstimatedShippingDate to FullyShippedDate, so it must stay
			// after the operator that creates FullyShippedDate.
			datasetOperatorNotebook.AddNewOperator(new OperatorTimeDifference
			{
				AttributeNameFirst = OrderToCashStandardAttributes.EstimatedShippingDate.Name,
				AttributeNameLast = OrderToCashStandardAttributes.FullyShippedDate.Name,
				DurationType = TimeSpanDurationTypeEnum.Day,
				NewAttributeName = OrderToCashStandardAttributes.ShipmentTimeliness.Name,
			});

			// Measured from the first CreateSalesOrderLine event to FullyInvoicedDate, as a
			// duration rather than whole days.
			datasetOperatorNotebook.AddNewOperator(new OperatorTimeDifferenceActivityToCaseAttribute
			{
				ActivityName = OrderToCashStandardActivities.CreateSalesOrderLine.Name,
				ActivityFirstOrLast = EventSelectionType.First,
				AttributeName = OrderToCashStandardAttributes.FullyInvoicedDate.Name,
				DurationType = TimeSpanDurationTypeEnum.Duration,
				NewAttributeName = OrderToCashStandardAttributes.CreatedToFullyInvoiced.Name,
			});

			datasetOperatorNotebook.AddNewOperator(new OperatorTimeDifferenceActivityToCaseAttribute
			{
				ActivityName = OrderToCashStandardActivities.CreateSalesOrderLine.Name,
				ActivityFirstOrLast = EventSelectionType.First,
				AttributeName = OrderToCashStandardAttributes.FullyShippedDate.Name,
				DurationType = TimeSpanDurationTypeEnum.Duration,
				NewAttributeName = OrderToCashStandardAttributes.CreatedToFullyShipped.Name,
			});

			// Span from full shipment to full invoicing; both endpoints come from the fully-done
			// operators above.
			datasetOperatorNotebook.AddNewOperator(new OperatorTimeDifference
			{
				AttributeNameFirst = OrderToCashStandardAttributes.FullyShippedDate.Name,
				AttributeNameLast = OrderToCashStandardAttributes.FullyInvoicedDate.Name,
				DurationType = TimeSpanDurationTypeEnum.Duration,
				NewAttributeName = OrderToCashStandardAttributes.FullyShippedToFullyInvoiced.Name,
			});

			// Span from full invoicing to full clearing, again from the derived dates.
			datasetOperatorNotebook.AddNewOperator(new OperatorTimeDifference
			{
				AttributeNameFirst = OrderToCashStandardAttributes.FullyInvoicedDate.Name,
				AttributeNameLast = OrderToCashStandardAttributes.FullyClearedDate.Name,
				DurationType = TimeSpanDurationTypeEnum.Duration,
				NewAttributeName = OrderToCashStandardAttributes.FullyInvoicedToFullyCleared.Name,
			});

			// Measured from line creation to FullyClearedDate, completing the creation-based spans
			// for shipped, invoiced and cleared.
			datasetOperatorNotebook.AddNewOperator(new OperatorTimeDifferenceActivityToCaseAttribute
			{
				ActivityName = OrderToCashStandardActivities.CreateSalesOrderLine.Name,
				ActivityFirstOrLast = EventSelectionType.First,
				AttributeName = OrderToCashStandardAttributes.FullyClearedDate.Name,
				DurationType = TimeSpanDurationTypeEnum.Duration,
				NewAttributeName = OrderToCashStandardAttributes.CreatedToFullyCleared.Name,
			});

			// Counts distinct InvoiceId values; a line invoiced twice under one InvoiceId counts
			// 1, under two ids counts 2.
			datasetOperatorNotebook.AddNewOperator(new OperatorActivityAttributeDistinctCount
			{
				ActivityAttributeName = OrderToCashStandardAttributes.InvoiceId.Name,
				NewAttributeName = OrderToCashStandardAttributes.NumberOfInvoices.Name,
			});

			// Marks a line as invoiced when either CreateInvoiceLine or SendInvoiceLine occurs in
			// the case.
			datasetOperatorNotebook.AddNewOperator(new OperatorContainsOneOfActivities
			{
				ActivityNames = new[] { OrderToCashStandardActivities.CreateInvoiceLine.Name, OrderToCashStandardActivities.SendInvoiceLine.Name },
				NewAttributeName = OrderToCashStandardAttributes.SalesOrderInvoiced.Name,
			});

			// Checks the incoming log: when it already has an IsCanceled column, no operator
			// derives one from CancelSalesOrderLine events.
			if (!log.HasColumn(OrderToCashStandardAttributes.IsCanceled.Name))
				datasetOperatorNotebook.AddNewOperator(new OperatorSetTrueIfActivityInCase
				{
					ActivityNames = new[]
					{
						OrderToCashStandardActivities.CancelSalesOrderLine.Name,
					},
					NewAttributeName = OrderToCashStandardAttributes.IsCanceled.Name,
				});

			// Same rule for IsDeleted, based on DeleteSalesOrderLine events.
			if (!log.HasColumn(OrderToCashStandardAttributes.IsDeleted.Name))
				datasetOperatorNotebook.AddNewOperator(new OperatorSetTrueIfActivityInCase
				{
					ActivityNames = new[]
					{
						OrderToCashStandardActivities.DeleteSalesOrderLine.Name,
					},
					NewAttributeName = OrderToCashStandardAttributes.IsDeleted.Name,
				});

			// Combines IsCanceled and IsDeleted into KilledSOLine, so it comes after both
			// conditional steps; either attribute comes from the log or from those steps.
			datasetOperatorNotebook.AddNewOperator(new Enrichment.OperatorOrCaseAtributes()
			{
				AttributeNames = new[]
				{
					OrderToCashStandardAttributes.IsCanceled.Name,
					OrderToCashStandardAttributes.IsDeleted.Name,
				},
				NewAttributeName = OrderToCashStandardAttributes.KilledSOLine.Name,
			});

			// Only ClearInvoice events are used: the span from ActivityTime to DueDate on each
			// such event, in days.
			datasetOperatorNotebook.AddNewOperator(new OperatorTimeDifferenceActivity()
			{
				ActivityAttributeNameFirst = OrderToCashStandardAttributes.ActivityTime.Name,
				ActivityAttributeNameLast = OrderToCashStandardAttributes.DueDate.Name,
				OnlySpecificActivityName = OrderToCashStandardActivities.ClearInvoice.Name,
				DurationType = TimeSpanDurationTypeEnum.Day,
				NewAttributeName = OrderToCashStandardAttributes.PaymentTimeliness.Name,
			});
		}
		/// <summary>
		/// Copies the core line attributes onto the case from the last create or update line event;
		/// GetNotebook calls this before any derived operator that reads them.
		/// </summary>
		private static void SetCaseRepresentativeMandatoryAttributes(
			SuperLog log,
			ValdetorEnrichmentNotebook datasetOperatorNotebook,
			string[] option1Activities)
		{
			// All six calls use the same activities, Last selection and true flag, so changing one
			// source rule means changing each call.
			datasetOperatorNotebook.RenameAndCreateCaseAttribute(log, OrderToCashStandardAttributes.SalesOrderId, option1Activities, EventSelectionType.Last, true);
			datasetOperatorNotebook.RenameAndCreateCaseAttribute(log, OrderToCashStandardAttributes.ItemName, option1Activities, EventSelectionType.Last, true);
			datasetOperatorNotebook.RenameAndCreateCaseAttribute(log, OrderToCashStandardAttributes.ItemCost, option1Activities, EventSelectionType.Last, true);
			datasetOperatorNotebook.RenameAndCreateCaseAttribute(log, OrderToCashStandardAttributes.TotalLineValue, option1Activities, EventSelectionType.Last, true);
			datasetOperatorNotebook.RenameAndCreateCaseAttribute(log, OrderToCashStandardAttributes.Quantity, option1Activities, EventSelectionType.Last, true);
			datasetOperatorNotebook.RenameAndCreateCaseAttribute(log, OrderToCashStandardAttributes.Customer, option1Activities, EventSelectionType.Last, true);
		}

		/// <summary>
		/// Copies the recommended attributes with the same activities and Last selection as the
		/// mandatory set.
		/// </summary>
		private static void SetCaseRepresentativeRecommendedAttributes(
			SuperLog log,
			ValdetorEnrichmentNotebook datasetOperatorNotebook,
			string[] option1Activities)
		{
			datasetOperatorNotebook.RenameAndCreateCaseAttribute(log, OrderToCashStandardAttributes.ExtractionVersion, option1Activities, EventSelectionType.Last, true);
			// IsCanceled and IsDeleted set up here come before AddDerivedAttributes, whose
			// HasColumn checks decide whether to derive them again from cancel and delete events.
			datasetOperatorNotebook.RenameAndCreateCaseAttribute(log, OrderToCashStandardAttributes.IsCanceled, option1Activities, EventSelectionType.Last, true);
			datasetOperatorNotebook.RenameAndCreateCaseAttribute(log, OrderToCashStandardAttributes.IsDeleted, option1Activities, EventSelectionType.Last, true);
			datasetOperatorNotebook.RenameAndCreateCaseAttribute(log, OrderToCashStandardAttributes.PaymentTerms, option1Activities, EventSelectionType.Last, true);
			datasetOperatorNotebook.RenameAndCreateCaseAttribute(log, OrderToCashStandardAttributes.Currency, option1Activities, EventSelectionType.Last, true);
			datasetOperatorNotebook.RenameAndCreateCaseAttribute(log, OrderToCashStandardAttributes.OrderLineDiscount, option1Activities, EventSelectionType.Last, true);
			// SalesOrderLineCreatedBy is also the target of the derived Resource operator in
			// AddDerivedAttributes, which is added to the notebook later.
			datasetOperatorNotebook.RenameAndCreateCaseAttribute(log, OrderToCashStandardAttributes.SalesOrderLineCreatedBy, option1Activities, EventSelectionType.Last, true);
			datasetOperatorNotebook.RenameAndCreateCaseAttribute(log, OrderToCashStandardAttributes.SalesOrderCreatedBy, option1Activities, EventSelectionType.Last, true);
			datasetOperatorNotebook.RenameAndCreateCaseAttribute(log, OrderToCashStandardAttributes.Company, option1Activities, EventSelectionType.Last, true);
			datasetOperatorNotebook.RenameAndCreateCaseAttribute(log, OrderToCashStandardAttributes.Department, option1Activities, EventSelectionType.Last, true);
			datasetOperatorNotebook.RenameAndCreateCaseAttribute(log, OrderToCashStandardAttributes.CustomerLocation, option1Activities, EventSelectionType.Last, true);
			datasetOperatorNotebook.RenameAndCreateCaseAttribute(log, OrderToCashStandardAttributes.Warehouse, option1Activities, EventSelectionType.Last, true);
			datasetOperatorNotebook.RenameAndCreateCaseAttribute(log, OrderToCashStandardAttributes.LocationInWarehouse, option1Activities, EventSelectionType.Last, true);
			datasetOperatorNotebook.RenameAndCreateCaseAttribute(log, OrderToCashStandardAttributes.ItemType, option1Activities, EventSelectionType.Last, true);
			datasetOperatorNotebook.RenameAndCreateCaseAttribute(log, OrderToCashStandardAttributes.DeliveryCity, option1Activities, EventSelectionType.Last, true);
			datasetOperatorNotebook.RenameAndCreateCaseAttribute(log, OrderToCashStandardAttributes.RequestedDeliveryDate, option1Activities, EventSelectionType.Last, true);
			// EstimatedShippingDate at case level is the start point of ShipmentTimeliness, while
			// its event-level form is the deadline for the missed-shipping-date activity.
			datasetOperatorNotebook.RenameAndCreateCaseAttribute(log, OrderToCashStandardAttributes.EstimatedShippingDate, option1Activities, EventSelectionType.Last, true);
			datasetOperatorNotebook.RenameAndCreateCaseAttribute(log, OrderToCashStandardAttributes.EstimatedDeliveryDate, option1Activities, EventSelectionType.Last, true);
			datasetOperatorNotebook.RenameAndCreateCaseAttribute(log, OrderToCashStandardAttributes.ExpectedDeliveryDate, option1Activities, EventSelectionType.Last, true);
		}
	}
}
