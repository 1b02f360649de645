/*
 * Builds an ordered list of enrichment operators for an accounts payable event log. The list
 * starts with preparation operators that trim strings, correct time zones, set expected order and
 * convert column types. Case attributes copied from invoice and payment activities come next, then
 * derived activities, then derived attributes, and finally display names and hidden required
 * attributes. GetNotebook drives this sequence and hands the same notebook and log to the private
 * helpers, which add operators depending on which columns and activities the log already has.
 * Later operators read attributes named by earlier ones, so the order in which operators are added
 * carries those dependencies.
 */
using valdetor.Engine.DatasetOperators.Activity;
using valdetor.Engine.DatasetOperators.Attribute;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Model.Super;
using valdetor.Engine.SuperMath;
using valdetor.Engine.Types;
using valdetor.Engine.Enrichment;
using valdetor.Engine.Standards.AccountsPayable;

namespace valdetor.Engine.DatasetOperators.Standards
{
	/// <summary>
	/// This operator notebook can be used to create a standard dataset operator notebook for the Accounts Payable Process.
	/// Generator does NOT generate derived attributes that already exist in the dataset.
	/// It does NOT overwrite existing case representative attributes either.
	/// It will however overwite derived attributes that it creates. But this seems appropriate as the notebook will be used to generate updated attributes
	/// on existing cases.
	/// </summary>
	public class DatasetOperatorNotebookGeneratorAccountsPayable : BaseDatasetOperatorNotebookGenerator
	{
		/// <summary>
		/// Returns a notebook for the Accounts Payable process, filled in a fixed order:
		/// preparation, mandatory case attributes, recommended case attributes, derived activities,
		/// derived attributes, then presentation settings.
		/// </summary>
		public override ValdetorEnrichmentNotebook GetNotebook ( SuperLog log )
		{
			// The notebook is created before the null check, so a caller always gets an instance
			// back, even when there is no log to inspect.
			ValdetorEnrichmentNotebook datasetOperatorNotebook = new ValdetorEnrichmentNotebook ( DatasetOperatorNotebook.AccountsPayable );

			// Every helper below reads the log's columns or activities, so with a null log the
			// notebook is returned without any of the operators added in this method.
			if ( log == null )
				return datasetOperatorNotebook;

			// Add preparatory operators that clean data and set data types on attributes, etc
			datasetOperatorNotebook.AddNewOperator ( new OperatorTrimAllStringAttributes () );
			// Added right after trimming and before the expected-order and type-conversion
			// operators, so all later operators in the list come after the time-zone correction.
			datasetOperatorNotebook.AddNewOperator ( new valdetor.Engine.Enrichment.TimeZone.OperatorCorrectTimeZone () );
			datasetOperatorNotebook.AddNewOperator ( new OperatorSetExpectedOrder { ProcessName = "AccountsPayable" } );
			// Converts columns using the standard attribute definitions; it is added before any
			// case attribute or derived attribute operator.
			datasetOperatorNotebook.AddNewOperator ( new OperatorConvertColumnsToProperDataTypeIfPossible { ProcessName = "AccountsPayable", StandardAttributes = new AccountsPayableStandardAttributes () } );


           // Holds the three invoice-handling activity names (Enter, Post, Update Invoice) that
           // the case-attribute helpers use as the source events for invoice fields.
           string [] standardEnterInvoiceActivities = new string []
		          {
                      AccountsPayableStandardActivities.EnterInvoice.Name,
                      AccountsPayableStandardActivities.PostInvoice.Name,
					  AccountsPayableStandardActivities.UpdateInvoice.Name
		          };

            // Holds the single Pay Invoice activity name; it is used only for the FullyPaid case
            // attribute in the recommended step.
            string [ ] standardPaymentActivities = new string [ ]
            {
                AccountsPayableStandardActivities.PayInvoice.Name 
			};

            // Mandatory attributes are set first because later operators, such as the due-date and
            // document-date time differences, read DueDate, TotalAmountValue and
            // InvoiceDocumentDate. selectLast is left at its default of false here.
            SetCaseRepresentativeMandatoryAttributes(log, datasetOperatorNotebook, standardEnterInvoiceActivities);
			// The recommended attributes include Currency and DiscountDate, which the
			// currency-conversion and discount operators in AddDerivedAttributes read later on.
			SetCaseRepresentativeRecommendedAttributes( log, datasetOperatorNotebook, standardEnterInvoiceActivities, standardPaymentActivities);
			// Derived activities are added before derived attributes, so an operator that may
			// create a Vendor Invoice activity comes ahead of the duration operators that measure
			// from Vendor Invoice.
			AddDerivedActivities ( log, datasetOperatorNotebook );
			AddDerivedAttributes ( log, datasetOperatorNotebook );

			// Added after every attribute operator, so the display-name operator follows all the
			// operators that create the attributes it names.
			datasetOperatorNotebook.AddNewOperator ( new OperatorAttributeSetDisplayNamesEtc ( new AccountsPayableStandardAttributes () ) );

            // Called on the static factory with the standard attribute type rather than with an
            // operator instance, after all operators have been added.
            StandardDatasetOperatorFactory.HideRequiredAttributes(datasetOperatorNotebook, typeof( AccountsPayableStandardAttributes ) ); 

            return datasetOperatorNotebook;
		}

		/// <summary>
		/// This method sets the case representative attributes for fields that are mandatory in the process.
		/// Since the standard may not have been followed or limited historical data may be present in the source system,
		/// we set these attributes to be able to work with an imperfect dataset.
		///
		/// In this case the attributes are the vendor, the due date, the total amount and the invoice document date.
		/// If the vendor invoice activity exists and there is no invoice document date, the document date is taken
		/// from the time of the vendor invoice activity.
		/// </summary>
		private static void SetCaseRepresentativeMandatoryAttributes ( SuperLog log, ValdetorEnrichmentNotebook datasetOperatorNotebook, string [ ] standardActivities, bool selectLast = false )
		{
			// Each mandatory attribute takes the First event selection over the three invoice
			// activities. selectLast is false for every call coming from GetNotebook.
			datasetOperatorNotebook.RenameAndCreateCaseAttribute ( log, AccountsPayableStandardAttributes.Vendor, standardActivities,
				 EventSelectionType.First, selectLast );

			datasetOperatorNotebook.RenameAndCreateCaseAttribute ( log, AccountsPayableStandardAttributes.DueDate, standardActivities,
				 EventSelectionType.First, selectLast );

			datasetOperatorNotebook.RenameAndCreateCaseAttribute ( log, AccountsPayableStandardAttributes.TotalAmountValue, standardActivities,
				 EventSelectionType.First, selectLast );

            // Both conditions must hold to take the date from the Vendor Invoice time. The else
            // branch runs when Vendor Invoice is absent and also when the log already has an
            // InvoiceDocumentDate column.
            if ( log.CaseView.DoesActivityExist ( AccountsPayableStandardActivities.VendorInvoice.Name ) && ! log.HasColumn ( AccountsPayableStandardAttributes.InvoiceDocumentDate.Name ) )
            {
                // Copies ActivityTime from Vendor Invoice events into InvoiceDocumentDate. For
                // example, a case whose Vendor Invoice event has time T gets InvoiceDocumentDate
                // derived from T. Selection is All rather than First.
                datasetOperatorNotebook.AddNewOperator(new CaseRepresentativeAttribute()
                {
                    EventColumnName = AccountsPayableStandardAttributes.ActivityTime.Name,
                    NewAttributeName = AccountsPayableStandardAttributes.InvoiceDocumentDate.Name,
                    CaseRepresentativeActivityNames = new string[] { AccountsPayableStandardActivities.VendorInvoice.Name },
                    CaseRepresentativeEventSelection = EventSelectionType.All
                } );
            }
            else
            {
				// Falls back to the invoice activities, like the other mandatory attributes. Its
				// result also feeds the operator in AddDerivedActivities that clones a Vendor
				// Invoice activity when none exists.
				datasetOperatorNotebook.RenameAndCreateCaseAttribute ( log, AccountsPayableStandardAttributes.InvoiceDocumentDate, standardActivities,
					 EventSelectionType.First, selectLast );
			}
        }


		/// <summary>
		/// Sets case representative attributes that are gathered from an invoice related activity. We look for these attributes
		/// if they exist in the activity data. They may not exist and in that case are skipped.
		///
		/// None of these attributes overwrites an existing attribute
		/// 
		/// </summary>
		private static void SetCaseRepresentativeRecommendedAttributes ( SuperLog log, ValdetorEnrichmentNotebook datasetOperatorNotebook, string [ ] standardActivities,
             string [ ] paymentsActivities, bool selectLast = false )
		{
			// ExtractionVersion passes true for the final argument, where the other invoice fields
			// pass selectLast. That makes it differ from them, since selectLast is false in every
			// call from GetNotebook.
			datasetOperatorNotebook.RenameAndCreateCaseAttribute ( log, AccountsPayableStandardAttributes.ExtractionVersion, standardActivities,
				 EventSelectionType.First, true );

			// Currency is read by every base-currency conversion operator added in
			// AddDerivedAttributes.
			datasetOperatorNotebook.RenameAndCreateCaseAttribute ( log, AccountsPayableStandardAttributes.Currency, standardActivities,
				 EventSelectionType.First, selectLast );

			datasetOperatorNotebook.RenameAndCreateCaseAttribute ( log, AccountsPayableStandardAttributes.PaymentTerms, standardActivities,
				 EventSelectionType.First, selectLast );

			datasetOperatorNotebook.RenameAndCreateCaseAttribute ( log, AccountsPayableStandardAttributes.DiscountRate, standardActivities,
				 EventSelectionType.First, selectLast );

			datasetOperatorNotebook.RenameAndCreateCaseAttribute ( log, AccountsPayableStandardAttributes.CashDiscountAmount, standardActivities,
				 EventSelectionType.First, selectLast );

			// DiscountDate is compared with FullyPaidDate later on to set IsDiscountMissed.
			datasetOperatorNotebook.RenameAndCreateCaseAttribute ( log, AccountsPayableStandardAttributes.DiscountDate, standardActivities,
				 EventSelectionType.First, selectLast );

			datasetOperatorNotebook.RenameAndCreateCaseAttribute ( log, AccountsPayableStandardAttributes.PurchaseOrderId, standardActivities,
				 EventSelectionType.First, selectLast );

			datasetOperatorNotebook.RenameAndCreateCaseAttribute ( log, AccountsPayableStandardAttributes.NumberOfLines, standardActivities,
				 EventSelectionType.First, selectLast );

			datasetOperatorNotebook.RenameAndCreateCaseAttribute ( log, AccountsPayableStandardAttributes.VendorCategory, standardActivities,
				 EventSelectionType.First, selectLast );

			datasetOperatorNotebook.RenameAndCreateCaseAttribute ( log, AccountsPayableStandardAttributes.Department, standardActivities,
				 EventSelectionType.First, selectLast );

			datasetOperatorNotebook.RenameAndCreateCaseAttribute ( log, AccountsPayableStandardAttributes.NumberOfDepartments, standardActivities,
				 EventSelectionType.First, selectLast );

			datasetOperatorNotebook.RenameAndCreateCaseAttribute ( log, AccountsPayableStandardAttributes.Departments, standardActivities,
				 EventSelectionType.First, selectLast );

			datasetOperatorNotebook.RenameAndCreateCaseAttribute ( log, AccountsPayableStandardAttributes.InvoiceNumber, standardActivities,
				 EventSelectionType.First, selectLast );

            // Uses only the Pay Invoice activity, with true as the final argument.
            // AddDerivedAttributes later adds its own FullyPaid comparison through a method that
            // is keyed on this same attribute name.
            datasetOperatorNotebook.RenameAndCreateCaseAttribute(log, AccountsPayableStandardAttributes.FullyPaid, paymentsActivities,
                 EventSelectionType.First, true );

			// The "Closed" column is looked up by literal name, not through the standard
			// attributes, and is handled only when the log has it.
			if ( log.HasColumn( "Closed") )
			{
				// Uses the overload that takes two literal names, "Closed" and "Closed_Activity",
				// instead of a standard attribute object, with true as the final argument.
				datasetOperatorNotebook.RenameAndCreateCaseAttribute( log, "Closed", "Closed_Activity", standardActivities,
					 EventSelectionType.First, true );
			}
		}


		/// <summary>
		/// This method creates attributes that are derived from activity times or existing attributes
		///
		/// All of the attributes are overwritten as they are derived and will need to be recalculated and won't match
		/// prior definitions
		///
		/// </summary>
		private static void AddDerivedAttributes ( SuperLog log, ValdetorEnrichmentNotebook datasetOperatorNotebook )
		{
			// Create attribute values for people that did specific activities
			if ( log.HasColumn ( AccountsPayableStandardAttributes.Resource.Name ) )
			{
				// The three resource operators are added only when a Resource column exists.
				// Entered-by uses All events of Enter Invoice, while posted-by and paid-by take
				// the First event of their activity.
				datasetOperatorNotebook.AddNewOperator ( new CaseRepresentativeAttribute()
				{
					EventColumnName = AccountsPayableStandardAttributes.Resource.Name,
					NewAttributeName = AccountsPayableStandardAttributes.InvoiceEnteredBy.Name,
					CaseRepresentativeActivityNames = new string [ ] { AccountsPayableStandardActivities.EnterInvoice.Name },
					CaseRepresentativeEventSelection = EventSelectionType.All,
					DerivedAttribute = true
				} );

				// The derived flag is set on all three resource attributes. The activity-time and
				// duration operators below do not set it.
				datasetOperatorNotebook.AddNewOperator ( new CaseRepresentativeAttribute ()
				{
					EventColumnName = AccountsPayableStandardAttributes.Resource.Name,
					NewAttributeName = AccountsPayableStandardAttributes.InvoicePostedBy.Name,
					CaseRepresentativeActivityNames = new string [ ] { AccountsPayableStandardActivities.PostInvoice.Name },
					CaseRepresentativeEventSelection = EventSelectionType.First,
					DerivedAttribute = true
				} );

				// Takes the Resource of the first Pay Invoice event, whereas InvoicePaidDate below
				// takes the last Pay Invoice event, so the two can come from different payments.
				datasetOperatorNotebook.AddNewOperator ( new CaseRepresentativeAttribute ()
				{
					EventColumnName = AccountsPayableStandardAttributes.Resource.Name,
					NewAttributeName = AccountsPayableStandardAttributes.InvoicePaidBy.Name,
					CaseRepresentativeActivityNames = new string [ ] { AccountsPayableStandardActivities.PayInvoice.Name },
					CaseRepresentativeEventSelection = EventSelectionType.First,
					DerivedAttribute = true
				} );
			}

			// InvoicePaidDate is the ActivityTime of the last Pay Invoice event.
			// PaymentTimeliness, PostInvoiceToPayInvoice and the payment category all read it, and
			// each of them is added after it.
			datasetOperatorNotebook.AddNewOperator ( new OperatorSelectSpecificActivityAttribute ()
			{
				ActivityName = AccountsPayableStandardActivities.PayInvoice.Name,
				ActivityFirstOrLast = FirstOrLastEnum.Last,
				ActivityAttributeName = AccountsPayableStandardAttributes.ActivityTime.Name,
				NewAttributeName = AccountsPayableStandardAttributes.InvoicePaidDate.Name
			} );

			// InvoicePostedDate is the time of the last Post Invoice event.
			// PostInvoiceToPayInvoice, DaysSincePosting and PostedToDueDate all read it.
			datasetOperatorNotebook.AddNewOperator ( new OperatorSelectSpecificActivityAttribute ()
			{
				ActivityFirstOrLast = FirstOrLastEnum.Last,
				ActivityName = AccountsPayableStandardActivities.PostInvoice.Name, // "Post Invoice"
				ActivityAttributeName = AccountsPayableStandardAttributes.ActivityTime.Name, // Event Time.
				NewAttributeName = AccountsPayableStandardAttributes.InvoicePostedDate.Name // Invoice Posted Date
			} );

			// Measures in days between DueDate and the InvoicePaidDate created just above. The
			// result is used by the payment category and working capital operators.
			datasetOperatorNotebook.AddNewOperator ( new OperatorTimeDifference ()
			{
				AttributeNameFirst = AccountsPayableStandardAttributes.DueDate.Name, // Due Date
				AttributeNameLast = AccountsPayableStandardAttributes.InvoicePaidDate.Name, // Invoice Paid Date
				DurationType = TimeSpanDurationTypeEnum.Days,
				NewAttributeName = AccountsPayableStandardAttributes.PaymentTimeliness.Name
			} );


			// Converts the case-level total amount into the log's base currency, using the case
			// Currency attribute. It is added only through the IfNotAlreadyThere path with the
			// log.
			datasetOperatorNotebook.AddNewOperatorIfNotAlreadyThere( log, new valdetor.Engine.Enrichment.Operators.Case.Attribute.OperatorConvertCurrencyToBaseAttribute()
			{
				AttributeName = AccountsPayableStandardAttributes.TotalAmountValue.Name,
				CurrencyAttributeName = AccountsPayableStandardAttributes.Currency.Name,
				NewCurrency = log.BaseCurrency,
				NewAttributeName = AccountsPayableStandardAttributes.TotalAmountValueBase.Name
			} );

			// Same conversion as above, but on the event-level names of the amount and currency
			// attributes, which produces an event-level base amount.
			datasetOperatorNotebook.AddNewOperatorIfNotAlreadyThere( log, new valdetor.Engine.Enrichment.Operators.Case.Attribute.OperatorConvertCurrencyToBaseAttribute()
			{
				AttributeName = AccountsPayableStandardAttributes.TotalAmountValue.EventName,
				CurrencyAttributeName = AccountsPayableStandardAttributes.Currency.EventName,
				NewCurrency = log.BaseCurrency,
				NewAttributeName = AccountsPayableStandardAttributes.TotalAmountValueBase.EventName
			} );


			// Durations between activities in the process. 
			datasetOperatorNotebook.AddNewOperator ( new Enrichment.OperatorDurationBetweenActivities ()
			{
				FirstActivityName = AccountsPayableStandardActivities.VendorInvoice.Name,
				FirstActivityFirstOrLast = FirstOrLastEnum.First,
				SecondActivityName = AccountsPayableStandardActivities.EnterInvoice.Name,
				SecondActivityFirstOrLast = FirstOrLastEnum.First,
				NewAttributeName = AccountsPayableStandardAttributes.VendorInvoiceToEnterInvoice.Name
			} );

			// Pairs the first Enter Invoice with the last Post Invoice, so an invoice posted twice
			// is measured to its final posting.
			datasetOperatorNotebook.AddNewOperator ( new Enrichment.OperatorDurationBetweenActivities ()
			{
				FirstActivityName = AccountsPayableStandardActivities.EnterInvoice.Name,
				FirstActivityFirstOrLast = FirstOrLastEnum.First,
				SecondActivityName = AccountsPayableStandardActivities.PostInvoice.Name,
				SecondActivityFirstOrLast = FirstOrLastEnum.Last,
				NewAttributeName = AccountsPayableStandardAttributes.EnterInvoiceToPostInvoice.Name
			} );

			// Works from the two date attributes rather than from activity events, and measures in
			// Hours, unlike the other date differences here, which use days.
			datasetOperatorNotebook.AddNewOperator ( new OperatorTimeDifference ()
			{
				AttributeNameFirst = AccountsPayableStandardAttributes.InvoicePostedDate.Name, 
				AttributeNameLast = AccountsPayableStandardAttributes.InvoicePaidDate.Name, 
				NewAttributeName = AccountsPayableStandardAttributes.PostInvoiceToPayInvoice.Name,
				DurationType = TimeSpanDurationTypeEnum.Hours
			} );

			// Measured from the first Vendor Invoice, which may be an activity cloned in
			// AddDerivedActivities when the log had none.
			datasetOperatorNotebook.AddNewOperator ( new Enrichment.OperatorDurationBetweenActivities ()
			{
				FirstActivityName = AccountsPayableStandardActivities.VendorInvoice.Name,
				FirstActivityFirstOrLast = FirstOrLastEnum.First,
				SecondActivityName = AccountsPayableStandardActivities.PostInvoice.Name,
				SecondActivityFirstOrLast = FirstOrLastEnum.Last,
				NewAttributeName = AccountsPayableStandardAttributes.VendorInvoiceToPostInvoice.Name
			} );

			// Spans from the first Vendor Invoice to the last Pay Invoice, so a case with partial
			// payments is measured to its final payment.
			datasetOperatorNotebook.AddNewOperator ( new Enrichment.OperatorDurationBetweenActivities ()
			{
				FirstActivityName = AccountsPayableStandardActivities.VendorInvoice.Name,
				FirstActivityFirstOrLast = FirstOrLastEnum.First,
				SecondActivityName = AccountsPayableStandardActivities.PayInvoice.Name,
				SecondActivityFirstOrLast = FirstOrLastEnum.Last,
				NewAttributeName = AccountsPayableStandardAttributes.VendorInvoiceToPayInvoice.Name
			} );

			// Set default attributes
			datasetOperatorNotebook.AddNewOperator ( new OperatorPaymentCategoryAttribute ()
			{
				DueDateAttributeName = AccountsPayableStandardAttributes.DueDate.Name,
				PaidDateAttributeName = AccountsPayableStandardAttributes.InvoicePaidDate.Name,
				PaymentTimelinessAttributeName = AccountsPayableStandardAttributes.PaymentTimeliness.Name,
				NewAttributeName = AccountsPayableStandardAttributes.PaymentCategory.Name
			} );

			// Combines PaymentTimeliness (days) with the base-currency total. For example, 5 days
			// and 1000 in base currency give 5000 if the two are multiplied. Both inputs are added
			// earlier in this method.
			datasetOperatorNotebook.AddNewOperatorIfNotAlreadyThere ( log, new Enrichment.Operators.Case.Math.OperatorMultiplyCaseAtributes ()
			{
				AttributeNames = new string [ ] { AccountsPayableStandardAttributes.PaymentTimeliness.Name, AccountsPayableStandardAttributes.TotalAmountValueBase.Name },
				NewAttributeName = AccountsPayableStandardAttributes.WorkingCapitalImpact.Name
			} );

			// The literal "~~UseCurrentDate~~" is passed where an attribute name goes, here as the
			// later end, and OperatorTimeDifference decides how it is read. InvoiceAge runs from
			// the document date.
			datasetOperatorNotebook.AddNewOperatorIfNotAlreadyThere ( log, new OperatorTimeDifference ()
			{
				AttributeNameFirst = AccountsPayableStandardAttributes.InvoiceDocumentDate.Name,
				AttributeNameLast = "~~UseCurrentDate~~",
				NewAttributeName = AccountsPayableStandardAttributes.InvoiceAge.Name,
				DurationType = TimeSpanDurationTypeEnum.Days
			} );

			// The literal is the first end here and DueDate the later one, the reverse of
			// InvoiceAge. DaysTillDueDate is read by the overdue category operator at the end of
			// this method.
			datasetOperatorNotebook.AddNewOperatorIfNotAlreadyThere ( log, new OperatorTimeDifference ()
			{
				AttributeNameFirst = "~~UseCurrentDate~~",
				AttributeNameLast = AccountsPayableStandardAttributes.DueDate.Name,
				NewAttributeName = AccountsPayableStandardAttributes.DaysTillDueDate.Name,
				DurationType = TimeSpanDurationTypeEnum.Days
			} );

			// DaysSincePosting runs from the last posting time, with the current-date literal as
			// the later end.
			datasetOperatorNotebook.AddNewOperatorIfNotAlreadyThere ( log, new OperatorTimeDifference ()
			{
				AttributeNameFirst = AccountsPayableStandardAttributes.InvoicePostedDate.Name,
				AttributeNameLast = "~~UseCurrentDate~~",
				NewAttributeName = AccountsPayableStandardAttributes.DaysSincePosting.Name,
				DurationType = TimeSpanDurationTypeEnum.Days
			} );

			// Sums the event-level amount column over Pay Invoice events only, rounded to 2
			// decimals, with null when no payment exists. For example, payments of 400.00 and
			// 600.50 give 1000.50.
			datasetOperatorNotebook.AddNewOperatorIfNotAlreadyThere ( log, new OperatorSumActivityValues ()
			{
				ColumnName = AccountsPayableStandardAttributes.TotalAmountValue.EventName,
				ActivityName = AccountsPayableStandardActivities.PayInvoice.Name,
				DefaultValueIfActivityDoesNotExist = null,
				NumberOfDecimals = 2,
				NewAttributeName = AccountsPayableStandardAttributes.TotalPaidAmount.Name
			} );

			// Converts the summed paid amount using the case-level Currency, so all payments in a
			// case are treated as being in that one currency.
			datasetOperatorNotebook.AddNewOperatorIfNotAlreadyThere( log, new valdetor.Engine.Enrichment.Operators.Case.Attribute.OperatorConvertCurrencyToBaseAttribute()
			{
				AttributeName = AccountsPayableStandardAttributes.TotalPaidAmount.Name,
				CurrencyAttributeName = AccountsPayableStandardAttributes.Currency.Name,
				NewCurrency = log.BaseCurrency,
				NewAttributeName = AccountsPayableStandardAttributes.TotalPaidAmountBase.Name
			} );

			// Uses the case-level paid total and invoice total, not the base-currency values. For
			// example, 1000.50 paid against 1200.00 invoiced gives -199.50.
			datasetOperatorNotebook.AddNewOperatorIfNotAlreadyThere ( log, new OperatorSubtractCaseAtributes ()
			{
				ColumnName = AccountsPayableStandardAttributes.TotalPaidAmount.Name,
				MinusColumnName = AccountsPayableStandardAttributes.TotalAmountValue.Name,
				NumberOfDecimals = 2,
				NewAttributeName = AccountsPayableStandardAttributes.DifferencePostToPaid.Name
			} );

			// Converts the difference above into the base currency, again using the case Currency
			// attribute.
			datasetOperatorNotebook.AddNewOperatorIfNotAlreadyThere ( log, new valdetor.Engine.Enrichment.Operators.Case.Attribute.OperatorConvertCurrencyToBaseAttribute()
			{
				AttributeName = AccountsPayableStandardAttributes.DifferencePostToPaid.Name,
				CurrencyAttributeName = AccountsPayableStandardAttributes.Currency.Name,
				NewCurrency = log.BaseCurrency,
				NewAttributeName = AccountsPayableStandardAttributes.DifferencePostToPaidBase.Name
			} );

			// Both inputs come from the mandatory step. InvoiceDocumentDate may be taken from the
			// Vendor Invoice activity time when the log had no document date column.
			datasetOperatorNotebook.AddNewOperator ( new OperatorTimeDifference ()
			{
				AttributeNameFirst = AccountsPayableStandardAttributes.InvoiceDocumentDate.Name, // Invoice Document Date
				AttributeNameLast = AccountsPayableStandardAttributes.DueDate.Name, // Due Date
				NewAttributeName = AccountsPayableStandardAttributes.VendorInvoiceToDueDate.Name,
				DurationType = TimeSpanDurationTypeEnum.Days
			} );

			// Works from the Update Invoice activity, the same activity that NumberOfChanges
			// counts next.
			datasetOperatorNotebook.AddNewOperator ( new OperatorTouchlessInvoice ()
			{
				ActivityName = AccountsPayableStandardActivities.UpdateInvoice.Name,
				NewAttributeName = AccountsPayableStandardAttributes.TouchlessInvoice.Name
			} );

			// Counts Update Invoice events per case. For example, a case with three Update Invoice
			// events gets 3.
			datasetOperatorNotebook.AddNewOperator ( new Enrichment.OperatorCountActivities ()
			{
				ActivityNames = new string [ ] { AccountsPayableStandardActivities.UpdateInvoice.Name },
				NewAttributeName = AccountsPayableStandardAttributes.NumberOfChanges.Name
			} );

			// Only derives IsCancelled from the Cancel Invoice activity when the log has no
			// IsCancelled column, so an existing column is kept as it is.
			if ( ! log.HasColumn ( AccountsPayableStandardAttributes.IsCancelled.Name ) )
			{
				datasetOperatorNotebook.AddNewOperatorIfNotAlreadyThere ( log, new OperatorContainsActivity ()
				{
					ActivityName = AccountsPayableStandardActivities.CancelInvoice.Name,
					NewAttributeName = AccountsPayableStandardAttributes.IsCancelled.Name
				} );
			}

			// Same rule for IsDeleted with the Delete Invoice activity.
			if ( ! log.HasColumn ( AccountsPayableStandardAttributes.IsDeleted.Name ) )
			{
				datasetOperatorNotebook.AddNewOperatorIfNotAlreadyThere ( log, new OperatorContainsActivity ()
				{
					ActivityName = AccountsPayableStandardActivities.DeleteInvoice.Name,
					NewAttributeName = AccountsPayableStandardAttributes.IsDeleted.Name
				} );
			}

			// Combines IsCancelled and IsDeleted, whether they came from the log or were derived
			// just above. For example, a cancelled but not deleted invoice gives a killed invoice.
			datasetOperatorNotebook.AddNewOperatorIfNotAlreadyThere( log, new Enrichment.OperatorOrCaseAtributes ()
			{
				AttributeNames = new string [ ] { AccountsPayableStandardAttributes.IsCancelled.Name, AccountsPayableStandardAttributes.IsDeleted.Name },
				NewAttributeName = AccountsPayableStandardAttributes.KilledInvoice.Name
			} );


			// Added through a method keyed on the FullyPaid attribute name, because FullyPaid may
			// already be set from Pay Invoice in the recommended step. For example, 1000.50 paid
			// against 1200.00 does not reach the invoice total.
			datasetOperatorNotebook.AddNewOperatorIfAttributeNotAlreadyThere( log, AccountsPayableStandardAttributes.FullyPaid.Name, new OperatorGreaterThanOrEqaulCaseAtributes ()
			{
				ColumnName1 = AccountsPayableStandardAttributes.TotalPaidAmount.Name,
				ColumnName2 = AccountsPayableStandardAttributes.TotalAmountValue.Name,
				NewAttributeName = AccountsPayableStandardAttributes.FullyPaid.Name
			} );

			// FullyPaidDate comes from the last Pay Invoice time and depends on FullyPaid,
			// whichever of the two sources produced it.
			datasetOperatorNotebook.AddNewOperatorIfNotAlreadyThere ( log, new OperatorLastActivityTimeIfAttributeTrue ()
			{
                AttributeName =  AccountsPayableStandardAttributes.FullyPaid.Name, 
                ActivityName = AccountsPayableStandardActivities.PayInvoice.Name ,
				NewAttributeName =  AccountsPayableStandardAttributes.FullyPaidDate.Name
			} );

			// Compares the fully paid date with the discount date from the recommended step. A
			// payment date later than the discount date sets IsDiscountMissed.
			datasetOperatorNotebook.AddNewOperator ( new OperatorGreaterThanCaseAtributes ()
			{
				ColumnName1 = AccountsPayableStandardAttributes.FullyPaidDate.Name,
				ColumnName2 = AccountsPayableStandardAttributes.DiscountDate.Name,
				NewAttributeName = AccountsPayableStandardAttributes.IsDiscountMissed.Name
			} );

			// Copies CashDiscountAmount into LostDiscountValue depending on IsDiscountMissed, so
			// this chain depends on the three operators just above it.
			datasetOperatorNotebook.AddNewOperator ( new OperatorSelectAtributesIfOtherAttributeIsTrue ()
			{
				AttributeTrue = AccountsPayableStandardAttributes.IsDiscountMissed.Name,
				AttributeSelect = AccountsPayableStandardAttributes.CashDiscountAmount.Name,
				NewAttributeName = AccountsPayableStandardAttributes.LostDiscountValue.Name
			} );
			// Days between the last posting time and the due date.
			datasetOperatorNotebook.AddNewOperator ( new OperatorTimeDifference ()
			{
				AttributeNameFirst = AccountsPayableStandardAttributes.InvoicePostedDate.Name,
				AttributeNameLast = AccountsPayableStandardAttributes.DueDate.Name,
				DurationType = TimeSpanDurationTypeEnum.Days,
				NewAttributeName = AccountsPayableStandardAttributes.PostedToDueDate.Name
			} );

			// Both sides are base-currency values created earlier, so cases in different
			// currencies can be compared. The result is rounded to 2 decimals.
			datasetOperatorNotebook.AddNewOperatorIfNotAlreadyThere( log, new OperatorCasePercentAttributes()
			{
				NumeratorColumnName = AccountsPayableStandardAttributes.TotalPaidAmountBase.Name,
				DenominatorColumnName = AccountsPayableStandardAttributes.TotalAmountValueBase.Name,
				NumberOfDecimals = 2,
				NewAttributeName = AccountsPayableStandardAttributes.PaidPercent.Name
			} );

			// Same subtraction as DifferencePostToPaid, but on base-currency values and computed
			// directly rather than by converting that difference.
			datasetOperatorNotebook.AddNewOperatorIfNotAlreadyThere( log, new OperatorSubtractCaseAtributes()
			{
				ColumnName = AccountsPayableStandardAttributes.TotalPaidAmountBase.Name,
				MinusColumnName = AccountsPayableStandardAttributes.TotalAmountValueBase.Name,
				NumberOfDecimals = 2,
				NewAttributeName = AccountsPayableStandardAttributes.PaidDifference.Name
			} );

			// Only the days-till-due-date column is given; the operator sets no new attribute name
			// here, so it uses its own output name.
			datasetOperatorNotebook.AddNewOperatorIfNotAlreadyThere( log, new OperatorOverdueCategory()
			{
				DaysTillDueDateColumnName = AccountsPayableStandardAttributes.DaysTillDueDate.Name
			} );

		}

		/// <summary>
		/// This method adds new activities that are derived.
		///
		/// They will not be created if any of these activities with the given names already exist in the process. 
		/// 
		/// </summary>
		private static void AddDerivedActivities ( SuperLog log, ValdetorEnrichmentNotebook datasetOperatorNotebook )
		{
			// Each derived activity is added only when the log does not already contain an
			// activity with that name, so existing events are not duplicated.
			if ( ! log.CaseView.DoesActivityExist ( AccountsPayableStandardActivities.DueDateMissed.Name ) )
			{
				// The invoice was paid after the due date
				datasetOperatorNotebook.AddNewOperator ( new OperatorAddMissedDeadlineActivity ()
				{
					DeadlineActivityFirstOrLast = FirstOrLastEnum.Last,
					DeadlineActivityAttributeName = AccountsPayableStandardAttributes.DueDate.EventName, // Due date
					ExecutionActivityFirstOrLast = FirstOrLastEnum.Last,
					ExecutionActivityName = AccountsPayableStandardActivities.PayInvoice.Name, // "Pay Invoice"
					NewActivityName = AccountsPayableStandardActivities.DueDateMissed.Name, //  "Due Date Missed"
					NewExpectedOrder = AccountsPayableStandardActivities.DueDateMissed.ExpectedOrder,
					UseCurrentDate = true,
					UseInVariantCalculation = false
				} );
			}

			if ( ! log.CaseView.DoesActivityExist ( AccountsPayableStandardActivities.PaidEarly.Name ) )
			{
				// Invoice was paid prior to the due date
				datasetOperatorNotebook.AddNewOperator ( new OperatorAddBeforeDeadlineActivity ()
				{
					DeadlineActivityFirstOrLast = FirstOrLastEnum.Last,
					DeadlineActivityName = AccountsPayableStandardActivities.PostInvoice.Name, // "Post Invoice"
					DeadlineActivityAttributeName = AccountsPayableStandardAttributes.DueDate.EventName, // Due Date
					ExecutionActivityFirstOrLast = FirstOrLastEnum.Last,
					ExecutionActivityName = AccountsPayableStandardActivities.PayInvoice.Name, // "Pay Invoice"
					NewActivityName = AccountsPayableStandardActivities.PaidEarly.Name, // "Paid Early"
					NewExpectedOrder = AccountsPayableStandardActivities.PaidEarly.ExpectedOrder,
					UseInVariantCalculation = false
				} );
			}

			// Only when the log has no Vendor Invoice activity: a Vendor Invoice is created from
			// the InvoiceDocumentDate case attribute, using the last Post Invoice event as the
			// template.
			if ( ! log.CaseView.DoesActivityExist ( AccountsPayableStandardActivities.VendorInvoice.Name ) )
			{
				// Vendor created their own invoice
				datasetOperatorNotebook.AddNewOperator ( new OperatorAddActivityCloneFromCaseAttribute ()
				{
					AttributeColumnName = AccountsPayableStandardAttributes.InvoiceDocumentDate.Name,
					CloneLastActivityName = AccountsPayableStandardActivities.PostInvoice.Name, // "Post Invoice"
					NewActivityName = AccountsPayableStandardActivities.VendorInvoice.Name,
					NewActivityDisplayName = "Vendor Created Invoice",
					NewExpectedOrder = AccountsPayableStandardActivities.VendorInvoice.ExpectedOrder
				} );
			}
		}
	}
}
