/*
 * Builds the ordered operator notebook that enriches a procure-to-pay log, working at purchase
 * order line level. GetNotebook first registers general clean-up operators, then copies standard
 * event attributes up to case attributes, then adds derived activities, then a long chain of
 * derived case attributes, and finally hides required attributes and sets display names. The
 * helper methods take no state of their own: each one only appends operators to the notebook
 * passed in, and some look at the log to decide whether to add an operator. Many derived operators
 * read attributes that earlier operators produce, so both the call order in GetNotebook and the
 * order of registrations inside AddDerivedAttributes carry those dependencies.
 */
using valdetor.Engine.DatasetOperators.Activity;
using valdetor.Engine.DatasetOperators.Attribute;
using valdetor.Engine.Enrichment;
using valdetor.Engine.Enrichment.Operators.Case.Attribute;
using valdetor.Engine.Enrichment.Operators.Case.Math;
using valdetor.Engine.Enrichment.TimeZone;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Standards.ProcureToPay;
using valdetor.Engine.SuperMath;
using valdetor.Engine.Types;

namespace valdetor.Engine.DatasetOperators.Standards
{
    /// <summary>
    /// DatasetOperatorNotebookGeneratorProcureToPay operator set definition class.
    /// </summary>
    public class DatasetOperatorNotebookGeneratorProcureToPay : BaseDatasetOperatorNotebookGenerator
    {
        /// <summary>
        /// Produce a ValdetorEnrichmentNotebook that puts an enrichment notebook together. 
        /// </summary>
        /// <param name="log">The log for which to create the enrichment notebook.</param>
        /// <returns>The created enrichment notebook.</returns>
        public override ValdetorEnrichmentNotebook GetNotebook(SuperLog log)
        {
			// The notebook is created before the null check, so a null log still gets a notebook
			// object back rather than null.
			var datasetOperatorNotebook = new ValdetorEnrichmentNotebook(409);
			
            // With no log there are no columns or activities to inspect, and every helper below
            // reads the log, so the method stops here.
            if (log == null)
			{
				// Returned without any operators added by this method.
				return datasetOperatorNotebook;
			}

            // The general operators come first, ahead of any operator that copies or derives
            // values from the log's columns.
            datasetOperatorNotebook.AddNewOperator(new OperatorTrimAllStringAttributes());

            datasetOperatorNotebook.AddNewOperator(new OperatorCorrectTimeZone());

            // Gives the notebook the expected activity order for the ProcureToPay process;
            // MissedDeliveryDateLine later supplies its own ExpectedOrder when it is added.
            datasetOperatorNotebook.AddNewOperator(new OperatorSetExpectedOrder()
            {
                ProcessName = "ProcureToPay"
            });

            // Uses the ProcureToPay standard attribute set so that columns can be converted to the
            // types those attributes declare.
            datasetOperatorNotebook.AddNewOperator(new OperatorConvertColumnsToProperDataTypeIfPossible()
            {
                ProcessName = "ProcureToPay",
                StandardAttributes = new ProcureToPayStandardAttributes()
            });

            // These are the events whose values are copied to the case. Every case attribute below
            // takes the value from the last such event (EventSelectionType.Last), so an update
            // outranks the line creation that came before it.
            var option1Activities = new string[]
            {
                ProcureToPayStandardActivities.CreatePurchaseOrderLine.Name,
                ProcureToPayStandardActivities.UpdatePurchaseOrderLine.Name,
                ProcureToPayStandardActivities.UpdatePurchaseOrderHeader.Name
            };

            // Handles a source column named PurchOrderId under the standard purchase order id
            // name; this runs before SetCaseRepresentativeMandatoryAttributes, whose first call
            // works on PurchaseOrderId.
            datasetOperatorNotebook.RenameIfNeeded(log, "PurchOrderId", ProcureToPayStandardAttributes.PurchaseOrderId.Name);

            // Mandatory attributes are set up before the recommended ones, and both use the same
            // three source activities from option1Activities.
            SetCaseRepresentativeMandatoryAttributes(log, datasetOperatorNotebook, option1Activities);

            SetCaseRepresentativeRecommendedAttributes(log, datasetOperatorNotebook, option1Activities);

            // Derived activities are added before derived attributes because AddDerivedAttributes
            // refers to VendorInvoiceLine, which AddDerivedActivities creates.
            AddDerivedActivities(log, datasetOperatorNotebook);

            AddDerivedAttributes(log, datasetOperatorNotebook);

            // Runs after every enrichment operator has been registered, using the ProcureToPay
            // attribute type to decide what to hide.
            StandardDatasetOperatorFactory.HideRequiredAttributes(datasetOperatorNotebook, typeof(ProcureToPayStandardAttributes));

            // Display names are registered last so that they also cover the attributes derived
            // above.
            datasetOperatorNotebook.AddNewOperator(new OperatorAttributeSetDisplayNamesEtc(new ProcureToPayStandardAttributes()));

            return datasetOperatorNotebook;
        }

        /// <summary>
        /// Adds the operators that create new activities. It inspects the log only to decide
        /// whether to add the update-line operator; the other two operators are always added.
        /// </summary>
        private static void AddDerivedActivities(SuperLog log, ValdetorEnrichmentNotebook datasetOperatorNotebook)
        {
            // The line-update operator is only added when the log's case view already contains
            // UpdatePurchaseOrderLine events; otherwise it is left out of the notebook.
            if (log.CaseView.DoesActivityExist(ProcureToPayStandardActivities.UpdatePurchaseOrderLine.Name))
            {
                datasetOperatorNotebook.AddNewOperator(new OperatorAddPurchaseOrderLineActivitiesForUpdates());
            }

            // Sets up a missed-deadline activity. The deadline comes from the ExpectedDeliveryDate
            // event attribute on the last matching event, and it is compared against the last
            // ReceivePurchaseOrderLine event. UseCurrentDate is set, and the new activity gets the
            // MissedDeliveryDateLine name, display name and expected order.
            datasetOperatorNotebook.AddNewOperator(new OperatorAddMissedDeadlineActivity()
            {
                DeadlineActivityAttributeName = ProcureToPayStandardAttributes.ExpectedDeliveryDate.EventName,
                DeadlineActivityFirstOrLast = FirstOrLastEnum.Last,
                ExecutionActivityName = ProcureToPayStandardActivities.ReceivePurchaseOrderLine.Name,
                ExecutionActivityFirstOrLast = FirstOrLastEnum.Last,
                NewActivityName = ProcureToPayStandardActivities.MissedDeliveryDateLine.Name,
                NewActivityDisplayName = ProcureToPayStandardActivities.MissedDeliveryDateLine.DisplayName,
                NewExpectedOrder = ProcureToPayStandardActivities.MissedDeliveryDateLine.ExpectedOrder,
                UseCurrentDate = true
            });

            // Creates VendorInvoiceLine activities from the InvoiceDocumentDate column on
            // PostInvoiceLine events. InvoiceId and InvoiceDocumentDate are listed as the
            // attributes to change, and NumberOfInvoices later counts the distinct InvoiceId
            // values.
            datasetOperatorNotebook.AddNewOperator(new OperatorAddActivitiesFromActivityAttribute()
            {
                DateAttributeColumnName = ProcureToPayStandardAttributes.InvoiceDocumentDate.Name,
                AttributeActivityName = ProcureToPayStandardActivities.PostInvoiceLine.Name,
                NewActivity = ProcureToPayStandardActivities.VendorInvoiceLine,
                ChangeAttributes = new string[]
                {
                    ProcureToPayStandardAttributes.InvoiceId.Name,
                    ProcureToPayStandardAttributes.InvoiceDocumentDate.Name
                }
            });
        }

        /// <summary>
        /// Registers the derived case and event attributes. Many operators read the output of an
        /// earlier one, for example Change feeds ChangeCategory, IsFullyEntered and IsFullyPosted
        /// feed IsFullyInvoiced, and FullyReceivedDate feeds several durations, so an operator must
        /// stay below every operator whose NewAttributeName it reads. Calls that pass the log go
        /// through AddNewOperatorIfNotAlreadyThere; the others are added without that check.
        /// </summary>
        private static void AddDerivedAttributes(SuperLog log, ValdetorEnrichmentNotebook datasetOperatorNotebook)
        {
			// Case-level conversion: TotalLineValue and Currency are turned into
			// TotalLineValueBase in the log's base currency. The matching event-level conversion
			// comes next.
			datasetOperatorNotebook.AddNewOperatorIfNotAlreadyThere(log, new OperatorConvertCurrencyToBaseAttribute()
			{
				AttributeName = ProcureToPayStandardAttributes.TotalLineValue.Name,
				CurrencyAttributeName = ProcureToPayStandardAttributes.Currency.Name,
				NewCurrency = log.BaseCurrency,
				NewAttributeName = ProcureToPayStandardAttributes.TotalLineValueBase.Name,
				NewAttributeDescription = "Total PO line value in base currency. (Note: calculated only when not found in the system.)"
			});

			// The same conversion on the event-level names (EventName). Its output
			// TotalLineValueBase.EventName is the value attribute that the three-way match
			// operator reads further down.
			datasetOperatorNotebook.AddNewOperatorIfNotAlreadyThere(log, new OperatorConvertCurrencyToBaseAttribute()
			{
				AttributeName = ProcureToPayStandardAttributes.TotalLineValue.EventName,
				CurrencyAttributeName = ProcureToPayStandardAttributes.Currency.EventName,
				NewCurrency = log.BaseCurrency,
				NewAttributeName = ProcureToPayStandardAttributes.TotalLineValueBase.EventName,
				NewAttributeDescription = "Total PO line value in base currency. (Note: calculated only when not found in the system.)"
			});

			// Case-level item cost in base currency. The event-level ItemCost conversion is
			// registered much later, just before TouchlessPOLine.
			datasetOperatorNotebook.AddNewOperatorIfNotAlreadyThere(log, new OperatorConvertCurrencyToBaseAttribute()
			{
				AttributeName = ProcureToPayStandardAttributes.ItemCost.Name,
				CurrencyAttributeName = ProcureToPayStandardAttributes.Currency.Name,
				NewCurrency = log.BaseCurrency,
				NewAttributeName = ProcureToPayStandardAttributes.ItemCostBase.Name,
				NewAttributeDescription = "Item cost in base currency."
			});			

            // Each of these five counters looks at a single update activity and writes one
            // per-kind change count: price, quantity, item name, currency and expected delivery.
            datasetOperatorNotebook.AddNewOperatorIfNotAlreadyThere(log, new OperatorCountActivities()
            {
                ActivityNames = new string[]
                {
                    ProcureToPayStandardActivities.UpdatePurchaseOrderPrice.Name
                },
                NewAttributeName = ProcureToPayStandardAttributes.PriceChanges.Name
            });

            datasetOperatorNotebook.AddNewOperatorIfNotAlreadyThere(log, new OperatorCountActivities()
            {
                ActivityNames = new string[]
                {
                    ProcureToPayStandardActivities.UpdatePurchaseOrderQuantity.Name
                },
                NewAttributeName = ProcureToPayStandardAttributes.QuantityChanges.Name
            });

            datasetOperatorNotebook.AddNewOperatorIfNotAlreadyThere(log, new OperatorCountActivities()
            {
                ActivityNames = new string[]
                {
                    ProcureToPayStandardActivities.UpdatePurchaseOrderItemName.Name
                },
                NewAttributeName = ProcureToPayStandardAttributes.ItemChanges.Name
            });

            datasetOperatorNotebook.AddNewOperatorIfNotAlreadyThere(log, new OperatorCountActivities()
            {
                ActivityNames = new string[]
                {
                    ProcureToPayStandardActivities.UpdatePurchaseOrderCurrency.Name
                },
                NewAttributeName = ProcureToPayStandardAttributes.CurrencyChanges.Name
            });

            datasetOperatorNotebook.AddNewOperatorIfNotAlreadyThere(log, new OperatorCountActivities()
            {
                ActivityNames = new string[]
                {
                    ProcureToPayStandardActivities.UpdatePurchaseOrderExpectedDelivery.Name
                },
                NewAttributeName = ProcureToPayStandardAttributes.ExpectedDeliveryDateChanges.Name
            });

            // Flags a case as changed based on the same five update activities counted above.
            // ChangeCategory reads this flag, so the flag has to be registered first.
            datasetOperatorNotebook.AddNewOperatorIfNotAlreadyThere(log, new OperatorSetTrueForActivities()
			{
				ActivityNames = new string[]
				{
					ProcureToPayStandardActivities.UpdatePurchaseOrderCurrency.Name,
					ProcureToPayStandardActivities.UpdatePurchaseOrderItemName.Name,
					ProcureToPayStandardActivities.UpdatePurchaseOrderExpectedDelivery.Name,
					ProcureToPayStandardActivities.UpdatePurchaseOrderPrice.Name,
					ProcureToPayStandardActivities.UpdatePurchaseOrderQuantity.Name
				},
				NewAttributeName = ProcureToPayStandardAttributes.Change.Name
			});

            // Reads the Change flag from the operator above. Its update list has seven names: the
            // five change kinds plus UpdatePurchaseOrderLine and UpdatePurchaseOrderVendor. The
            // base activity list includes VendorInvoiceLine, which AddDerivedActivities creates.
            datasetOperatorNotebook.AddNewOperatorIfNotAlreadyThere(log, new OperatorUpdateCategorization()
            {
                ActivityNames = new string[]
                {
                    ProcureToPayStandardActivities.CreatePurchaseOrderLine.Name,
                    ProcureToPayStandardActivities.ReceivePurchaseOrderLine.Name,
                    ProcureToPayStandardActivities.VendorInvoiceLine.Name,
                    ProcureToPayStandardActivities.PostInvoiceLine.Name
                },
                UpdateActivityNames = new string[]
                {
                    ProcureToPayStandardActivities.UpdatePurchaseOrderCurrency.Name,
                    ProcureToPayStandardActivities.UpdatePurchaseOrderItemName.Name,
                    ProcureToPayStandardActivities.UpdatePurchaseOrderLine.Name,
                    ProcureToPayStandardActivities.UpdatePurchaseOrderExpectedDelivery.Name,
                    ProcureToPayStandardActivities.UpdatePurchaseOrderPrice.Name,
                    ProcureToPayStandardActivities.UpdatePurchaseOrderQuantity.Name,
                    ProcureToPayStandardActivities.UpdatePurchaseOrderVendor.Name
                },
                IsChangeAttributeName = ProcureToPayStandardAttributes.Change.Name,
                NewAttributeName = ProcureToPayStandardAttributes.ChangeCategory.Name
            });

            // Counts the same five update activities as the Change flag. TouchlessPOLine later
            // compares this total for equality with 0, so a case that has any of these updates
            // does not get a match.
            datasetOperatorNotebook.AddNewOperatorIfNotAlreadyThere(log, new OperatorCountActivities()
            {
                ActivityNames = new string[]
                {
                    ProcureToPayStandardActivities.UpdatePurchaseOrderCurrency.Name,
                    ProcureToPayStandardActivities.UpdatePurchaseOrderItemName.Name,
                    ProcureToPayStandardActivities.UpdatePurchaseOrderExpectedDelivery.Name,
                    ProcureToPayStandardActivities.UpdatePurchaseOrderPrice.Name,
                    ProcureToPayStandardActivities.UpdatePurchaseOrderQuantity.Name
                },
                NewAttributeName = ProcureToPayStandardAttributes.TotalChanges.Name
            });

            // IsCancelled is only derived when the log has no column of that name, so a supplied
            // cancellation column is kept as it is.
            if (!log.HasColumn(ProcureToPayStandardAttributes.IsCancelled.Name))
            {
                datasetOperatorNotebook.AddNewOperatorIfNotAlreadyThere(log, new OperatorContainsActivity()
                {
                    ActivityName = ProcureToPayStandardActivities.CancelPurchaseOrderLine.Name,
                    NewAttributeName = ProcureToPayStandardAttributes.IsCancelled.Name
                });
            }

            // Takes the Resource of the first CreatePurchaseOrderLine event (First here, unlike
            // the Last used for the copied attributes). The fallback to the latest event is
            // switched off, and the attribute is flagged as derived.
            datasetOperatorNotebook.AddNewOperator(new CaseRepresentativeAttribute()
            {
                EventColumnName = ProcureToPayStandardAttributes.Resource.Name,
                NewAttributeName = ProcureToPayStandardAttributes.PurchaseOrderLineCreatedBy.Name,
                CaseRepresentativeActivityNames = new string[]
                {
                    ProcureToPayStandardActivities.CreatePurchaseOrderLine.Name
                },
                CaseRepresentativeEventSelection = EventSelectionType.First,
                SelectLatestEventIfSpecificsAreNull = false,
                DerivedAttribute = true
            });

            // The three operators below compare the case Quantity with the Quantity event values
            // of one activity each: receipts, entered invoices and posted invoices. Each writes
            // its own flag.
            datasetOperatorNotebook.AddNewOperator(new OperatorTrueIfFullyDone()
            {
                ExpectedCaseAttributeName = ProcureToPayStandardAttributes.Quantity.Name,
                ActivityNameToSum = ProcureToPayStandardActivities.ReceivePurchaseOrderLine.Name,
                ActivityAttributeToSum = ProcureToPayStandardAttributes.Quantity.EventName,
                NewAttributeName = ProcureToPayStandardAttributes.IsFullyReceived.Name
            });

            datasetOperatorNotebook.AddNewOperator(new OperatorTrueIfFullyDone()
            {
                ExpectedCaseAttributeName = ProcureToPayStandardAttributes.Quantity.Name,
                ActivityNameToSum = ProcureToPayStandardActivities.EnterInvoiceLine.Name,
                ActivityAttributeToSum = ProcureToPayStandardAttributes.Quantity.EventName,
                NewAttributeName = ProcureToPayStandardAttributes.IsFullyEntered.Name
            });

            datasetOperatorNotebook.AddNewOperator(new OperatorTrueIfFullyDone()
            {
                ExpectedCaseAttributeName = ProcureToPayStandardAttributes.Quantity.Name,
                ActivityNameToSum = ProcureToPayStandardActivities.PostInvoiceLine.Name,
                ActivityAttributeToSum = ProcureToPayStandardAttributes.Quantity.EventName,
                NewAttributeName = ProcureToPayStandardAttributes.IsFullyPosted.Name
            });

            // Combines IsFullyEntered and IsFullyPosted, both registered just above, into
            // IsFullyInvoiced. An OR of the two flags is true when either one is true.
            datasetOperatorNotebook.AddNewOperator(new OperatorOrCaseAtributes()
            {
                AttributeNames = new string[]
                {
                    ProcureToPayStandardAttributes.IsFullyEntered.Name,
                    ProcureToPayStandardAttributes.IsFullyPosted.Name
                },
                NewAttributeName = ProcureToPayStandardAttributes.IsFullyInvoiced.Name
            });

            // These three date operators use the same Quantity and activity pairs as the three
            // flags above, and write the matching FullyReceived, FullyEntered and FullyPosted
            // dates.
            datasetOperatorNotebook.AddNewOperator(new OperatorFullyDoneDate()
            {
                ExpectedCaseAttributeName = ProcureToPayStandardAttributes.Quantity.Name,
                ActivityNameToSum = ProcureToPayStandardActivities.ReceivePurchaseOrderLine.Name,
                ActivityAttributeToSum = ProcureToPayStandardAttributes.Quantity.EventName,
                NewAttributeName = ProcureToPayStandardAttributes.FullyReceivedDate.Name
            });

            datasetOperatorNotebook.AddNewOperator(new OperatorFullyDoneDate()
            {
                ExpectedCaseAttributeName = ProcureToPayStandardAttributes.Quantity.Name,
                ActivityNameToSum = ProcureToPayStandardActivities.EnterInvoiceLine.Name,
                ActivityAttributeToSum = ProcureToPayStandardAttributes.Quantity.EventName,
                NewAttributeName = ProcureToPayStandardAttributes.FullyEnteredDate.Name
            });

            datasetOperatorNotebook.AddNewOperator(new OperatorFullyDoneDate()
            {
                ExpectedCaseAttributeName = ProcureToPayStandardAttributes.Quantity.Name,
                ActivityNameToSum = ProcureToPayStandardActivities.PostInvoiceLine.Name,
                ActivityAttributeToSum = ProcureToPayStandardAttributes.Quantity.EventName,
                NewAttributeName = ProcureToPayStandardAttributes.FullyPostedDate.Name
            });

            // FullyInvoicedDate is taken from the InvoiceDocumentDate event column and gated by
            // IsFullyInvoiced, not calculated by a fully-done date operator as the other three
            // dates are.
            datasetOperatorNotebook.AddNewOperator(new OperatorMaxValueIfTrue()
            {
                BooleanCaseAttribute = ProcureToPayStandardAttributes.IsFullyInvoiced.Name,
                EventColumnName = ProcureToPayStandardAttributes.InvoiceDocumentDate.Name,
                NewAttributeName = ProcureToPayStandardAttributes.FullyInvoicedDate.Name
            });


            // DeliveryTimeliness runs from the case ExpectedDeliveryDate to FullyReceivedDate and
            // is measured in milliseconds, while every other duration in this method uses days.
            datasetOperatorNotebook.AddNewOperator(new OperatorTimeDifference()
            {
                AttributeNameFirst = ProcureToPayStandardAttributes.ExpectedDeliveryDate.Name,
                AttributeNameLast = ProcureToPayStandardAttributes.FullyReceivedDate.Name,
                DurationType = TimeSpanDurationTypeEnum.Milliseconds,
                NewAttributeName = ProcureToPayStandardAttributes.DeliveryTimeliness.Name
            });

            // Price checks treat UpdatePurchaseOrderLine or UpdatePurchaseOrderPrice as optional
            // sources for the ordered price, and quantity checks treat UpdatePurchaseOrderLine or
            // UpdatePurchaseOrderQuantity the same way. Both are compared against receipts and
            // posted invoices, using the event-level base value from the second currency
            // conversion and the event-level Quantity.
            datasetOperatorNotebook.AddNewOperatorIfNotAlreadyThere(log, new Operator3WayMatchTypeAttributes()
            {
                ActivityPO = ProcureToPayStandardActivities.CreatePurchaseOrderLine.Name,
                ActivityPO_Price_Optionals = new string[]
                {
                    ProcureToPayStandardActivities.UpdatePurchaseOrderLine.Name,
                    ProcureToPayStandardActivities.UpdatePurchaseOrderPrice.Name
                },
                ActivityPO_Quantity_Optionals = new string[]
                {
                    ProcureToPayStandardActivities.UpdatePurchaseOrderLine.Name,
                    ProcureToPayStandardActivities.UpdatePurchaseOrderQuantity.Name
                },
                ActivityReceive = ProcureToPayStandardActivities.ReceivePurchaseOrderLine.Name,
                ActivityInvoice = ProcureToPayStandardActivities.PostInvoiceLine.Name,
                ValueAttributeName = ProcureToPayStandardAttributes.TotalLineValueBase.EventName,
                QuantityAttributeName = ProcureToPayStandardAttributes.Quantity.EventName,
                NewAttributeNamePriceType = ProcureToPayStandardAttributes.ThreeWayMatchTypePrice.Name,
                NewAttributeNamePriceDifference = ProcureToPayStandardAttributes.ThreeWayMatchPriceDifference.Name,
                NewAttributeNameQuantityType = ProcureToPayStandardAttributes.ThreeWayMatchTypeQuantity.Name,
                NewAttributeNameQuantityDifference = ProcureToPayStandardAttributes.ThreeWayMatchQuantityDifference.Name
            });

            // Each duration here starts from the first CreatePurchaseOrderLine event and ends at a
            // fully-done case date, in days. The dates must be registered earlier in this method.
            datasetOperatorNotebook.AddNewOperator(new OperatorTimeDifferenceActivityToCaseAttribute()
            {
                ActivityName = ProcureToPayStandardActivities.CreatePurchaseOrderLine.Name,
                ActivityFirstOrLast = EventSelectionType.First,
                AttributeName = ProcureToPayStandardAttributes.FullyInvoicedDate.Name,
                NewAttributeName = ProcureToPayStandardAttributes.CreatedToFullyInvoiced.Name,
                DurationType = TimeSpanDurationTypeEnum.Days
            });

            datasetOperatorNotebook.AddNewOperator(new OperatorTimeDifferenceActivityToCaseAttribute()
            {
                ActivityName = ProcureToPayStandardActivities.CreatePurchaseOrderLine.Name,
                ActivityFirstOrLast = EventSelectionType.First,
                AttributeName = ProcureToPayStandardAttributes.FullyReceivedDate.Name,
                NewAttributeName = ProcureToPayStandardAttributes.CreatedToFullyReceived.Name,
                DurationType = TimeSpanDurationTypeEnum.Days
            });

            // The next three durations use only case dates derived above: FullyInvoicedDate,
            // FullyReceivedDate and FullyPostedDate.
            datasetOperatorNotebook.AddNewOperator(new OperatorTimeDifference()
            {
                AttributeNameFirst = ProcureToPayStandardAttributes.FullyInvoicedDate.Name,
                AttributeNameLast = ProcureToPayStandardAttributes.FullyReceivedDate.Name,
                DurationType = TimeSpanDurationTypeEnum.Days,
                NewAttributeName = ProcureToPayStandardAttributes.FullyInvoicedToFullyReceived.Name
            });

            datasetOperatorNotebook.AddNewOperator(new OperatorTimeDifference()
            {
                AttributeNameFirst = ProcureToPayStandardAttributes.FullyInvoicedDate.Name,
                AttributeNameLast = ProcureToPayStandardAttributes.FullyPostedDate.Name,
                DurationType = TimeSpanDurationTypeEnum.Days,
                NewAttributeName = ProcureToPayStandardAttributes.FullyInvoicedToFullyPosted.Name
            });

            datasetOperatorNotebook.AddNewOperator(new OperatorTimeDifference()
            {
                AttributeNameFirst = ProcureToPayStandardAttributes.FullyReceivedDate.Name,
                AttributeNameLast = ProcureToPayStandardAttributes.FullyPostedDate.Name,
                DurationType = TimeSpanDurationTypeEnum.Days,
                NewAttributeName = ProcureToPayStandardAttributes.FullyReceivedToFullyPosted.Name
            });

            // Counts distinct InvoiceId values into NumberOfInvoices; InvoiceId is one of the
            // attributes named for change on the derived VendorInvoiceLine events.
            datasetOperatorNotebook.AddNewOperator(new OperatorActivityAttributeDistinctCount()
            {
                ActivityAttributeName = ProcureToPayStandardAttributes.InvoiceId.Name,
                NewAttributeName = ProcureToPayStandardAttributes.NumberOfInvoices.Name
            });

            // Only the output name is configured here; all other settings are left at the
            // operator's defaults.
            datasetOperatorNotebook.AddNewOperator(new OperatorMaverickBuyingCategory()
            {
                NewAttributeName = ProcureToPayStandardAttributes.MaverickBuyingCategory.Name
            });

            // Sums the Quantity event values of ReceivePurchaseOrderLine events to 2 decimals. A
            // case with no receipt gets the configured default of 0 instead.
            datasetOperatorNotebook.AddNewOperatorIfNotAlreadyThere(log, new OperatorSumActivityValues()
            {
                ColumnName = ProcureToPayStandardAttributes.Quantity.EventName,
                ActivityName = ProcureToPayStandardActivities.ReceivePurchaseOrderLine.Name,
                DefaultValueIfActivityDoesNotExist = 0,
                NumberOfDecimals = 2,
                NewAttributeName = ProcureToPayStandardAttributes.ReceivedQuantity.Name
            });

            // Reads ReceivedQuantity from the operator just above as the numerator and the case
            // Quantity as the denominator, rounded to 2 decimals.
            datasetOperatorNotebook.AddNewOperatorIfNotAlreadyThere(log, new OperatorCasePercentAttributes()
            {
                NumeratorColumnName = ProcureToPayStandardAttributes.ReceivedQuantity.Name,
                DenominatorColumnName = ProcureToPayStandardAttributes.Quantity.Name,
                NumberOfDecimals = 2,
                NewAttributeName = ProcureToPayStandardAttributes.ReceivedPercent.Name
            });

            datasetOperatorNotebook.AddNewOperatorIfNotAlreadyThere(log, new OperatorContainsActivity()
            {
                ActivityName = ProcureToPayStandardActivities.PostInvoiceLine.Name,
                NewAttributeName = ProcureToPayStandardAttributes.InvoicePosted.Name
            });

            // Event-level counterpart of the case-level ItemCost conversion near the top of this
            // method. It uses the event-level Currency name and writes ItemCostBase.EventName.
            datasetOperatorNotebook.AddNewOperatorIfNotAlreadyThere(log, new OperatorConvertCurrencyToBaseAttribute()
            {
                AttributeName = ProcureToPayStandardAttributes.ItemCost.EventName,
                CurrencyAttributeName = ProcureToPayStandardAttributes.Currency.EventName,
                NewCurrency = log.BaseCurrency,
                NewAttributeName = ProcureToPayStandardAttributes.ItemCostBase.EventName,
                NewAttributeDescription = "Item cost in base currency. This is the original activity attribute, because the Item cost can change during through out the purchase order process"
			});


			// TouchlessPOLine holds the result of comparing TotalChanges for equality with 0.
			datasetOperatorNotebook.AddNewOperator(new OperatorCaseAttributeCompare()
			{
				ColumnName = ProcureToPayStandardAttributes.TotalChanges.Name,
				CompareMethod = CompareMethodEnum.Equal,
				CompareValue = 0,
				NewAttributeName = ProcureToPayStandardAttributes.TouchlessPOLine.Name
			});

            // Takes IsFullyPosted, the post and clear invoice activities, and InvoiceId, and
            // writes IsFullyCleared. The FullyClearedDate and cleared durations below depend on
            // it.
            datasetOperatorNotebook.AddNewOperator(new OperatorProcureToPayIsFullyCleared()
            {
                IsFullyPostedColumnName = ProcureToPayStandardAttributes.IsFullyPosted.Name,
                PostInvoiceActivityName = ProcureToPayStandardActivities.PostInvoiceLine.Name,
                ClearInvoiceActivityName = ProcureToPayStandardActivities.ClearInvoice.Name,
                InvoiceIdColumnName = ProcureToPayStandardAttributes.InvoiceId.Name,
                NewAttributeName = ProcureToPayStandardAttributes.IsFullyCleared.Name
            });

            // FullyClearedDate comes from the last ClearInvoice activity and is gated on the
            // IsFullyCleared flag from the operator above.
            datasetOperatorNotebook.AddNewOperator(new OperatorLastActivityTimeIfAttributeTrue()
            {
                AttributeName = ProcureToPayStandardAttributes.IsFullyCleared.Name,
                ActivityName = ProcureToPayStandardActivities.ClearInvoice.Name,
                NewAttributeName = ProcureToPayStandardAttributes.FullyClearedDate.Name
            });


            // These three durations all end at FullyClearedDate, so they have to stay below the
            // two cleared operators above.
            datasetOperatorNotebook.AddNewOperator(new OperatorTimeDifferenceActivityToCaseAttribute()
            {
                ActivityName = ProcureToPayStandardActivities.CreatePurchaseOrderLine.Name,
                ActivityFirstOrLast = EventSelectionType.First,
                AttributeName = ProcureToPayStandardAttributes.FullyClearedDate.Name,
                NewAttributeName = ProcureToPayStandardAttributes.CreatedToFullyCleared.Name,
                DurationType = TimeSpanDurationTypeEnum.Days
            });

            datasetOperatorNotebook.AddNewOperator(new OperatorTimeDifference()
            {
                AttributeNameFirst = ProcureToPayStandardAttributes.FullyPostedDate.Name,
                AttributeNameLast = ProcureToPayStandardAttributes.FullyClearedDate.Name,
                DurationType = TimeSpanDurationTypeEnum.Days,
                NewAttributeName = ProcureToPayStandardAttributes.FullyPostedToFullyCleared.Name
            });

            datasetOperatorNotebook.AddNewOperator(new OperatorTimeDifference()
            {
                AttributeNameFirst = ProcureToPayStandardAttributes.FullyReceivedDate.Name,
                AttributeNameLast = ProcureToPayStandardAttributes.FullyClearedDate.Name,
                DurationType = TimeSpanDurationTypeEnum.Days,
                NewAttributeName = ProcureToPayStandardAttributes.FullyReceivedToFullyCleared.Name
            });

			// Runs from the first requisition line event to the last order confirmation event. The
			// two operators after it use the first and the last ConfirmPurchaseOrderLine event
			// instead.
			datasetOperatorNotebook.AddNewOperator(new OperatorTimeDifferenceActivityToActivity()
            {
                ActivityNameFirst = ProcureToPayStandardActivities.CreatePurchaseOrderRequisitionLine.Name,
                ActivityFirstType = EventSelectionType.First,
                ActivityNameSecond = ProcureToPayStandardActivities.ReceiveOrderConfirmation.Name,
                ActivitySecondType = EventSelectionType.Last,
                DurationType = TimeSpanDurationTypeEnum.Days,
                NewAttributeName = ProcureToPayStandardAttributes.RequestedToConfirmed.Name
            });

            datasetOperatorNotebook.AddNewOperator(new OperatorTimeDifferenceActivityToActivity()
            {
                ActivityNameFirst = ProcureToPayStandardActivities.CreatePurchaseOrderLine.Name,
                ActivityFirstType = EventSelectionType.First,
                ActivityNameSecond = ProcureToPayStandardActivities.ConfirmPurchaseOrderLine.Name,
                ActivitySecondType = EventSelectionType.First,
                DurationType = TimeSpanDurationTypeEnum.Days,
                NewAttributeName = ProcureToPayStandardAttributes.CreatedToConfirmedFirst.Name
            });

            datasetOperatorNotebook.AddNewOperator(new OperatorTimeDifferenceActivityToActivity()
            {
                ActivityNameFirst = ProcureToPayStandardActivities.CreatePurchaseOrderLine.Name,
                ActivityFirstType = EventSelectionType.First,
                ActivityNameSecond = ProcureToPayStandardActivities.ConfirmPurchaseOrderLine.Name,
                ActivitySecondType = EventSelectionType.Last,
                DurationType = TimeSpanDurationTypeEnum.Days,
                NewAttributeName = ProcureToPayStandardAttributes.CreatedToConfirmedLast.Name
            });

			// Refusal and receipt cancellation flags go through the log-aware add, but unlike
			// IsCancelled there is no HasColumn check around them.
			datasetOperatorNotebook.AddNewOperatorIfNotAlreadyThere(log, new OperatorContainsActivity()
			{
				ActivityName = ProcureToPayStandardActivities.RefusePurchaseOrderLine.Name,
				NewAttributeName = ProcureToPayStandardAttributes.IsRefused.Name
			});

            datasetOperatorNotebook.AddNewOperatorIfNotAlreadyThere(log, new OperatorContainsActivity()
            {
                ActivityName = ProcureToPayStandardActivities.CancelReceipt.Name,
                NewAttributeName = ProcureToPayStandardAttributes.IsReceiptCancelled.Name
            });

            // Takes event-level Quantity multiplied by ItemCost and compares the product with the
            // event-level TotalLineValue, writing the result to TotalLineValueDifference.
            datasetOperatorNotebook.AddNewOperatorIfNotAlreadyThere(log, new OperatorCompareAttributesWithCalculation()
            {
                Operator1ColumnName = ProcureToPayStandardAttributes.Quantity.EventName,
                Operator2ColumnName = ProcureToPayStandardAttributes.ItemCost.EventName,
                OperatorationType = OperatorationTypeEnum.Multiply,
                ResultColumnName = ProcureToPayStandardAttributes.TotalLineValue.EventName,
                NewAttributeName = ProcureToPayStandardAttributes.TotalLineValueDifference.Name
            });

            // ExpectedLeadTime runs from the first line creation to the case ExpectedDeliveryDate,
            // which is copied from the last of the option1Activities events.
            datasetOperatorNotebook.AddNewOperator(new OperatorTimeDifferenceActivityToCaseAttribute()
			{
				ActivityName = ProcureToPayStandardActivities.CreatePurchaseOrderLine.Name,
				ActivityFirstOrLast = EventSelectionType.First,
				AttributeName = ProcureToPayStandardAttributes.ExpectedDeliveryDate.Name,
				NewAttributeName = ProcureToPayStandardAttributes.ExpectedLeadTime.Name,
				DurationType = TimeSpanDurationTypeEnum.Days
			});

            // Set up per UpdatePurchaseOrderExpectedDelivery event: the ActivityTime of that event
            // is measured against the ActivityTime of the first CreatePurchaseOrderLine event, in
            // days.
            datasetOperatorNotebook.AddNewOperator(new OperatorTimeDifferenceThisActivityToOtherActivity()
			{
				ThisActivityAttributeName = ProcureToPayStandardAttributes.ActivityTime.Name,
                ThisActivityName = ProcureToPayStandardActivities.UpdatePurchaseOrderExpectedDelivery.Name,
				ActivityOtherAttributeName = ProcureToPayStandardAttributes.ActivityTime.Name,
                ActivityNameOther = ProcureToPayStandardActivities.CreatePurchaseOrderLine.Name,
				ActivityOtherType = EventSelectionType.First,
                NewAttributeName = ProcureToPayStandardAttributes.DaysToExpectedDeliveryChange.Name,
                DurationType = TimeSpanDurationTypeEnum.Days
			});

            // Divides the DaysToExpectedDeliveryChange values from the operator above by
            // CreatedToFullyReceived, which is registered earlier in this method.
            datasetOperatorNotebook.AddNewOperator(new OperatorDivideAtributes()
			{
				NumeratorColumnName = ProcureToPayStandardAttributes.DaysToExpectedDeliveryChange.Name,
				DenominatorColumnName = ProcureToPayStandardAttributes.CreatedToFullyReceived.Name,
                NewAttributeName = ProcureToPayStandardAttributes.PercentDaysToExpectedDeliveryChange.Name
			});

			// The first expected delivery date is taken from the first line creation event, and
			// the last one from the last UpdatePurchaseOrderExpectedDelivery event. A line that
			// has no such update has no event to take the last value from.
			datasetOperatorNotebook.AddNewOperator(new OperatorSelectSpecificActivityAttribute()
			{
				ActivityName = ProcureToPayStandardActivities.CreatePurchaseOrderLine.Name,
				ActivityFirstOrLast = FirstOrLastEnum.First,
				ActivityAttributeName = ProcureToPayStandardAttributes.ExpectedDeliveryDate.EventName,
				NewAttributeName = ProcureToPayStandardAttributes.ExpectedDeliveryDateFirst.Name
			});

			datasetOperatorNotebook.AddNewOperator(new OperatorSelectSpecificActivityAttribute()
			{
				ActivityName = ProcureToPayStandardActivities.UpdatePurchaseOrderExpectedDelivery.Name,
				ActivityFirstOrLast = FirstOrLastEnum.Last,
				ActivityAttributeName = ProcureToPayStandardAttributes.ExpectedDeliveryDate.EventName,
				NewAttributeName = ProcureToPayStandardAttributes.ExpectedDeliveryDateLast.Name
			});

            // The gap in days between the two expected delivery dates selected just above.
            datasetOperatorNotebook.AddNewOperator(new OperatorTimeDifference()
			{
				AttributeNameFirst = ProcureToPayStandardAttributes.ExpectedDeliveryDateFirst.Name,
				AttributeNameLast = ProcureToPayStandardAttributes.ExpectedDeliveryDateLast.Name,
				DurationType = TimeSpanDurationTypeEnum.Days,
                NewAttributeName = ProcureToPayStandardAttributes.ExpectedDeliveryDateDifference.Name
			});

			// Lead times from the first line creation to the first and to the last expected
			// delivery date, both in days.
			datasetOperatorNotebook.AddNewOperator(new OperatorTimeDifferenceActivityToCaseAttribute()
			{
				ActivityName = ProcureToPayStandardActivities.CreatePurchaseOrderLine.Name,
				ActivityFirstOrLast = EventSelectionType.First,
				AttributeName = ProcureToPayStandardAttributes.ExpectedDeliveryDateFirst.Name,
				NewAttributeName = ProcureToPayStandardAttributes.ExpectedLeadTimeFirst.Name,
				DurationType = TimeSpanDurationTypeEnum.Days
			});

            datasetOperatorNotebook.AddNewOperator(new OperatorTimeDifferenceActivityToCaseAttribute()
			{
				ActivityName = ProcureToPayStandardActivities.CreatePurchaseOrderLine.Name,
				ActivityFirstOrLast = EventSelectionType.First,
				AttributeName = ProcureToPayStandardAttributes.ExpectedDeliveryDateLast.Name,
				NewAttributeName = ProcureToPayStandardAttributes.ExpectedLeadTimeLast.Name,
				DurationType = TimeSpanDurationTypeEnum.Days
			});

            // Timeliness in days against the first and the last expected delivery dates. This is
            // separate from the millisecond DeliveryTimeliness, which uses the case
            // ExpectedDeliveryDate.
            datasetOperatorNotebook.AddNewOperator(new OperatorTimeDifference()
			{
				AttributeNameFirst = ProcureToPayStandardAttributes.ExpectedDeliveryDateFirst.Name,
				AttributeNameLast = ProcureToPayStandardAttributes.FullyReceivedDate.Name,
				DurationType = TimeSpanDurationTypeEnum.Days,
				NewAttributeName = ProcureToPayStandardAttributes.DeliveryTimelinessFirst.Name
			});

            datasetOperatorNotebook.AddNewOperator(new OperatorTimeDifference()
			{
				AttributeNameFirst = ProcureToPayStandardAttributes.ExpectedDeliveryDateLast.Name,
				AttributeNameLast = ProcureToPayStandardAttributes.FullyReceivedDate.Name,
				DurationType = TimeSpanDurationTypeEnum.Days,
				NewAttributeName = ProcureToPayStandardAttributes.DeliveryTimelinessLast.Name
			});

            // Picks the DaysToExpectedDeliveryChange value from the first and from the last
            // expected-delivery update event, which turns the per-event values into case
            // attributes.
            datasetOperatorNotebook.AddNewOperator(new OperatorSelectSpecificActivityAttribute()
			{
				ActivityName = ProcureToPayStandardActivities.UpdatePurchaseOrderExpectedDelivery.Name,
				ActivityFirstOrLast = FirstOrLastEnum.First,
				ActivityAttributeName = ProcureToPayStandardAttributes.DaysToExpectedDeliveryChange.Name,
				NewAttributeName = ProcureToPayStandardAttributes.DaysToExpectedDeliveryChangeFirst.Name
			});

			datasetOperatorNotebook.AddNewOperator(new OperatorSelectSpecificActivityAttribute()
			{
				ActivityName = ProcureToPayStandardActivities.UpdatePurchaseOrderExpectedDelivery.Name,
				ActivityFirstOrLast = FirstOrLastEnum.Last,
				ActivityAttributeName = ProcureToPayStandardAttributes.DaysToExpectedDeliveryChange.Name,
				NewAttributeName = ProcureToPayStandardAttributes.DaysToExpectedDeliveryChangeLast.Name
			});

            // The next four ratios all divide by CreatedToFullyReceived, so they relate to the
            // actual time from creation to full receipt.
            datasetOperatorNotebook.AddNewOperator(new OperatorDivideAtributes()
			{
				NumeratorColumnName = ProcureToPayStandardAttributes.DaysToExpectedDeliveryChangeFirst.Name,
				DenominatorColumnName = ProcureToPayStandardAttributes.CreatedToFullyReceived.Name,
				NewAttributeName = ProcureToPayStandardAttributes.PercentDaysToExpectedDeliveryChangeFirst.Name
			});

			datasetOperatorNotebook.AddNewOperator(new OperatorDivideAtributes()
			{
				NumeratorColumnName = ProcureToPayStandardAttributes.DaysToExpectedDeliveryChangeLast.Name,
				DenominatorColumnName = ProcureToPayStandardAttributes.CreatedToFullyReceived.Name,
				NewAttributeName = ProcureToPayStandardAttributes.PercentDaysToExpectedDeliveryChangeLast.Name
			});

			datasetOperatorNotebook.AddNewOperator(new OperatorDivideAtributes()
			{
				NumeratorColumnName = ProcureToPayStandardAttributes.DeliveryTimelinessFirst.Name,
				DenominatorColumnName = ProcureToPayStandardAttributes.CreatedToFullyReceived.Name,
				NewAttributeName = ProcureToPayStandardAttributes.DeliveryTimelinessPercentOfActualFirst.Name
			});

			datasetOperatorNotebook.AddNewOperator(new OperatorDivideAtributes()
			{
				NumeratorColumnName = ProcureToPayStandardAttributes.DeliveryTimelinessLast.Name,
				DenominatorColumnName = ProcureToPayStandardAttributes.CreatedToFullyReceived.Name,
				NewAttributeName = ProcureToPayStandardAttributes.DeliveryTimelinessPercentOfActualLast.Name
			});

            // These two ratios divide by the matching expected lead time (First or Last) instead
            // of the actual one.
            datasetOperatorNotebook.AddNewOperator(new OperatorDivideAtributes()
			{
				NumeratorColumnName = ProcureToPayStandardAttributes.DeliveryTimelinessFirst.Name,
				DenominatorColumnName = ProcureToPayStandardAttributes.ExpectedLeadTimeFirst.Name,
				NewAttributeName = ProcureToPayStandardAttributes.DeliveryTimelinessPercentOfExpectedFirst.Name
			});

			datasetOperatorNotebook.AddNewOperator(new OperatorDivideAtributes()
			{
				NumeratorColumnName = ProcureToPayStandardAttributes.DeliveryTimelinessLast.Name,
				DenominatorColumnName = ProcureToPayStandardAttributes.ExpectedLeadTimeLast.Name,
				NewAttributeName = ProcureToPayStandardAttributes.DeliveryTimelinessPercentOfExpectedLast.Name
			});

			// Stores the ActivityTime of the first CreatePurchaseOrderLine event as the line's
			// creation date.
			datasetOperatorNotebook.AddNewOperator(new OperatorSelectSpecificActivityAttributeDate()
			{
				ActivityAttributeName = ProcureToPayStandardAttributes.ActivityTime.Name,
				ActivityFirstOrLast = FirstOrLastEnum.First,
				ActivityName = ProcureToPayStandardActivities.CreatePurchaseOrderLine.Name,
				NewAttributeName = ProcureToPayStandardAttributes.POLineCreatedDate.Name
			});

			// Each of these four operators starts from a case value (TotalLineValue or Quantity)
			// and subtracts the same-named event values of one invoice activity (entered or
			// posted).
			datasetOperatorNotebook.AddNewOperator(new OperatorSubtractCaseAtributeSumActivity()
			{
				ColumnName = ProcureToPayStandardAttributes.TotalLineValue.Name,
				MinusActivityName = ProcureToPayStandardActivities.EnterInvoiceLine.Name,
				MinusColumnName = ProcureToPayStandardAttributes.TotalLineValue.EventName,
				NewAttributeName = ProcureToPayStandardAttributes.ValueDiffPO_EnterInvoice.Name
			});

			datasetOperatorNotebook.AddNewOperator(new OperatorSubtractCaseAtributeSumActivity()
			{
				ColumnName = ProcureToPayStandardAttributes.TotalLineValue.Name,
				MinusActivityName = ProcureToPayStandardActivities.PostInvoiceLine.Name,
				MinusColumnName = ProcureToPayStandardAttributes.TotalLineValue.EventName,
				NewAttributeName = ProcureToPayStandardAttributes.ValueDiffPO_PostInvoice.Name
			});

			datasetOperatorNotebook.AddNewOperator(new OperatorSubtractCaseAtributeSumActivity()
			{
				ColumnName = ProcureToPayStandardAttributes.Quantity.Name,
				MinusActivityName = ProcureToPayStandardActivities.EnterInvoiceLine.Name,
				MinusColumnName = ProcureToPayStandardAttributes.Quantity.EventName,
				NewAttributeName = ProcureToPayStandardAttributes.QuantityDiffPO_EnterInvoice.Name
			});

			datasetOperatorNotebook.AddNewOperator(new OperatorSubtractCaseAtributeSumActivity()
			{
				ColumnName = ProcureToPayStandardAttributes.Quantity.Name,
				MinusActivityName = ProcureToPayStandardActivities.PostInvoiceLine.Name,
				MinusColumnName = ProcureToPayStandardAttributes.Quantity.EventName,
				NewAttributeName = ProcureToPayStandardAttributes.QuantityDiffPO_PostInvoice.Name
			});

			// Groups lines by the PurchaseOrderId case attribute, which is created in
			// SetCaseRepresentativeMandatoryAttributes before this method runs.
			datasetOperatorNotebook.AddNewOperator(new OperatorCountLinesPerPO()
			{
				POColumnName = ProcureToPayStandardAttributes.PurchaseOrderId.Name,
				NewAttributeName = ProcureToPayStandardAttributes.NumberOfLinesInPO.Name
			});
        }

        /// <summary>
        /// Copies the seven mandatory standard attributes to case level from the option1Activities
        /// events, all with Last selection.
        /// </summary>
        private static void SetCaseRepresentativeMandatoryAttributes(SuperLog log,
            ValdetorEnrichmentNotebook datasetOperatorNotebook,
            string[] option1Activities)
        {
            datasetOperatorNotebook.RenameAndCreateCaseAttribute(
                log,
                ProcureToPayStandardAttributes.PurchaseOrderId,
                option1Activities,
                EventSelectionType.Last);

            datasetOperatorNotebook.RenameAndCreateCaseAttribute(
                log,
                ProcureToPayStandardAttributes.ItemName,
                option1Activities,
                EventSelectionType.Last);

            datasetOperatorNotebook.RenameAndCreateCaseAttribute(
                log,
                ProcureToPayStandardAttributes.ItemCost,
                option1Activities,
                EventSelectionType.Last);

            datasetOperatorNotebook.RenameAndCreateCaseAttribute(
                log,
                ProcureToPayStandardAttributes.TotalLineValue,
                option1Activities,
                EventSelectionType.Last);

            datasetOperatorNotebook.RenameAndCreateCaseAttribute(
                log,
                ProcureToPayStandardAttributes.Quantity,
                option1Activities,
                EventSelectionType.Last);

            datasetOperatorNotebook.RenameAndCreateCaseAttribute(
                log,
                ProcureToPayStandardAttributes.Vendor,
                option1Activities,
                EventSelectionType.Last);

            datasetOperatorNotebook.RenameAndCreateCaseAttribute(
                log,
                ProcureToPayStandardAttributes.PurchaseOrderCreatedBy,
                option1Activities,
                EventSelectionType.Last);
        }

        /// <summary>
        /// Copies the ten recommended standard attributes in the same way as the mandatory ones,
        /// plus ProductShipDate when it is present.
        /// </summary>
        private static void SetCaseRepresentativeRecommendedAttributes(SuperLog log,
            ValdetorEnrichmentNotebook datasetOperatorNotebook,
            string[] option1Activities)
        {
            datasetOperatorNotebook.RenameAndCreateCaseAttribute(
                log,
                ProcureToPayStandardAttributes.ExtractionVersion,
                option1Activities,
                EventSelectionType.Last);

            datasetOperatorNotebook.RenameAndCreateCaseAttribute(
                log,
                ProcureToPayStandardAttributes.PaymentTerms,
                option1Activities,
                EventSelectionType.Last);

            datasetOperatorNotebook.RenameAndCreateCaseAttribute(
                log,
                ProcureToPayStandardAttributes.Currency,
                option1Activities,
                EventSelectionType.Last);

            datasetOperatorNotebook.RenameAndCreateCaseAttribute(
                log,
                ProcureToPayStandardAttributes.ExpectedDeliveryDate,
                option1Activities,
                EventSelectionType.Last);

            datasetOperatorNotebook.RenameAndCreateCaseAttribute(
                log,
                ProcureToPayStandardAttributes.IsDeleted,
                option1Activities,
                EventSelectionType.Last);

            datasetOperatorNotebook.RenameAndCreateCaseAttribute(
                log,
                ProcureToPayStandardAttributes.Department,
                option1Activities,
                EventSelectionType.Last);

            datasetOperatorNotebook.RenameAndCreateCaseAttribute(
                log,
                ProcureToPayStandardAttributes.VendorRegion,
                option1Activities,
                EventSelectionType.Last);

            datasetOperatorNotebook.RenameAndCreateCaseAttribute(
                log,
                ProcureToPayStandardAttributes.Region,
                option1Activities,
                EventSelectionType.Last);

            datasetOperatorNotebook.RenameAndCreateCaseAttribute(
                log,
                ProcureToPayStandardAttributes.ItemType,
                option1Activities,
                EventSelectionType.Last);

            datasetOperatorNotebook.RenameAndCreateCaseAttribute(
                log,
                ProcureToPayStandardAttributes.Company,
                option1Activities,
                EventSelectionType.Last);

            // ProductShipDate is not one of the standard attributes used above, so it is only
            // handled when the log has a column with exactly that name.
            if (log.HasColumn("ProductShipDate"))
            {
                // Uses the overload that takes literal names: a case attribute called
                // ProductShipDate and the event attribute name ProductShipDate_Activity, again
                // taken from the last option1Activities event.
                datasetOperatorNotebook.RenameAndCreateCaseAttribute(
                    log,
                    "ProductShipDate",
                    "ProductShipDate_Activity",
                    option1Activities,
                    EventSelectionType.Last);
            }
        }
    }
}
