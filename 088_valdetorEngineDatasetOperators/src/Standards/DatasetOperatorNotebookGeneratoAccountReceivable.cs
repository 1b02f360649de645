/*
 * Assembles the ordered list of enrichment operators that turn an accounts receivable event log
 * into a standardised, enriched dataset. GetNotebook first adds generic clean-up and typing steps,
 * then lifts invoice-level values onto the case, then adds derived activities, then derived case
 * attributes, and finally hides helper columns and sets display names. The helpers share the log
 * and the notebook, and append to the same operator list in call order, so a later operator can
 * read a column an earlier one creates. AddDerivedAttributes also rewrites the static
 * RequiredAttributes and RequiredActivities metadata on the standard attribute definitions, which
 * the hiding step later receives by type.
 */
using valdetor.Engine.DatasetOperators.Attribute;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Standards.AccountsReceivable;
using valdetor.Engine.Enrichment;
using valdetor.Engine.Enrichment.Operators.Activity;
using valdetor.Engine.Enrichment.Operators.Case.Attribute;
using valdetor.Engine.Types;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.SuperMath;
using valdetor.Engine.Enrichment.Operators.Case.Math;
using valdetor.Engine.DatasetOperators.Activity;

namespace valdetor.Engine.DatasetOperators.Standards
{
    /// <summary>
    /// Accounts receivable notebook generator: overrides the base generator's GetNotebook and keeps
    /// all of its helpers private and static, so every piece of state it touches is either the
    /// passed log, the notebook or the static standard attribute and activity definitions.
    /// </summary>
    public class DatasetOperatorNotebookGeneratoAccountReceivable : BaseDatasetOperatorNotebookGenerator
    {
        /// <summary>
        /// Reads the log's case table, event table and columns only to decide which operators to
        /// add and with which parameters; the operators are appended to the notebook in the order
        /// the helpers are called.
        /// </summary>
        public override ValdetorEnrichmentNotebook GetNotebook(Model.Super.SuperLog log)
        {
            // The constructor argument is passed through as given; the same notebook instance is
            // filled by every helper below.
            var notebook = new ValdetorEnrichmentNotebook(421);

            // A null log returns the freshly constructed notebook without any operator added by
            // this method, so callers get an object rather than null.
            if (log == null)
                return notebook;




            //Add Base Transformations
            notebook.AddNewOperator( new OperatorTrimAllStringAttributes());

            // Time zone correction is added right after trimming, ahead of every date-based
            // operator in this notebook, such as the due-date-missed activity and the time
            // differences.
            notebook.AddNewOperator(new Enrichment.TimeZone.OperatorCorrectTimeZone());

            // Both this operator and the type conversion below receive the same process name
            // string, which ties them to the accounts receivable standard.
            notebook.AddNewOperator(new OperatorSetExpectedOrder() { ProcessName = "AccountsReceivable" });

            // Type conversion is placed before any arithmetic or date comparison operator, because
            // the derived steps subtract amounts, compare dates and sum values from these columns.
            notebook.AddNewOperator(new OperatorConvertColumnsToProperDataTypeIfPossible() { ProcessName = "AccountsReceivable", StandardAttributes = new AccountsReceivableStandardAttributes() });



            //Set Case Representative

            var mandatoryStandardActivities = new[] { AccountsReceivableStandardActivities.CreateInvoice.Name, AccountsReceivableStandardActivities.UpdateInvoice.Name };

            // Mandatory invoice values are lifted from CreateInvoice and UpdateInvoice events onto
            // the case before any derived attribute is built, since DueDate, TotalAmountValue and
            // InvoiceDocumentDate feed many of the later calculations.
            SetCaseRepresentativeMandatoryAttributes(log, notebook, mandatoryStandardActivities);

            // Uses the same two invoice activities as the mandatory set; Currency and
            // CashDiscountAmount lifted here are read later by the base currency conversions and
            // discount checks.
            SetCaseRepresentativeRecommendedAttributes(log, notebook, mandatoryStandardActivities);

            var standardPaymentActivities = new[] { AccountsReceivableStandardActivities.InvoicePaid.Name };

            // Payment values are taken only from InvoicePaid events, so they are kept apart from
            // the invoice-creation activities used above.
            SetCaseRepresentativePaymentAttributes(log, notebook, standardPaymentActivities);

            //Add Derived Activity
            AddDerivedActivities(log, notebook);

            //Add Derived Attribute
            AddDerivedAttributes(log, notebook);

            //Hide Required Attributes
            StandardDatasetOperatorFactory.HideRequiredAttributes(notebook, typeof(AccountsReceivableStandardAttributes));

            // Display names are set last so that they also cover the attributes created by every
            // earlier operator.
            notebook.AddNewOperator(new OperatorAttributeSetDisplayNamesEtc(new AccountsReceivableStandardAttributes()));

            return notebook;

        }




        /// <summary>
        /// Method is used to add any derived activities based on Standard cash collection attributes of the log that are currently existing.
        /// </summary>
        /// <param name="log">Current Log</param>
        /// <param name="datasetOperatorNotebook">Current Notebook</param>
        private static void AddDerivedActivities(SuperLog log, ValdetorEnrichmentNotebook datasetOperatorNotebook)
        {
            //Invoice Document Date --> Invoice Date
            if (!log.CaseView.DoesActivityExist(AccountsReceivableStandardActivities.InvoiceDate.Name))
            {
                // Only reached when the log has no InvoiceDate activity yet. The case-level column
                // is preferred; the event-level column under its EventName is used only when the
                // case table lacks it, so at most one of the two operators is added.
                if (log.CaseTable.HasColumn(AccountsReceivableStandardAttributes.InvoiceDocumentDate.Name))
                {
                    //Add operator Case Attribute --> Activity
                    datasetOperatorNotebook.AddNewOperator(new OperatorAddActivityFromCaseAttribute()
                    {
                        DateAttributeColumnName = AccountsReceivableStandardAttributes.InvoiceDocumentDate.Name,
                        NewActivity = AccountsReceivableStandardActivities.InvoiceDate
                    });
                }
                else if (log.EventTable.HasColumn(AccountsReceivableStandardAttributes.InvoiceDocumentDate.EventName))
                {
                    //Add operator Activity Attribute --> Activity
                    datasetOperatorNotebook.AddNewOperator(new OperatorAddActivitiesFromActivityAttribute()
                    {
                        DateAttributeColumnName = AccountsReceivableStandardAttributes.InvoiceDocumentDate.EventName,
                        AttributeActivityName = AccountsReceivableStandardActivities.CreateInvoice.Name,
                        NewActivity = AccountsReceivableStandardActivities.InvoiceDate
                    });
                }
            }

            //Due Date Missed
            if (log.CaseTable.HasColumn(AccountsReceivableStandardAttributes.DueDate.Name))
            {
                // The case-level DueDate is preferred; the event-level fallback below is only used
                // when the case table has no such column. Both paths compare against the last
                // InvoicePaid event and set UseCurrentDate, so they are configured alike for the
                // same missed deadline.
                datasetOperatorNotebook.AddNewOperator(new OperatorAddActivityForMissedCaseDeadline()
                {
                    DeadlineAttribute = AccountsReceivableStandardAttributes.DueDate.Name,
                    ExecutionActivityName = AccountsReceivableStandardActivities.InvoicePaid.Name,
                    ExecutionActivityFirstOrLast = FirstOrLastEnum.Last,
                    UseCurrentDate = true,
                    NewActivity = AccountsReceivableStandardActivities.DueDateMissed
                });
            }
            else if (log.EventTable.HasColumn(AccountsReceivableStandardAttributes.DueDate.EventName))
            {
                // The event-based operator takes the new activity's name and expected order as
                // separate values, while the case-based one above receives the whole standard
                // activity object; both draw them from DueDateMissed.
                datasetOperatorNotebook.AddNewOperator(new OperatorAddMissedDeadlineActivity()
                {
                    DeadlineActivityAttributeName = AccountsReceivableStandardAttributes.DueDate.EventName,
                    DeadlineActivityFirstOrLast = FirstOrLastEnum.Last,
                    ExecutionActivityName = AccountsReceivableStandardActivities.InvoicePaid.Name,
                    ExecutionActivityFirstOrLast = FirstOrLastEnum.Last,
                    UseCurrentDate = true,
                    NewExpectedOrder = AccountsReceivableStandardActivities.DueDateMissed.ExpectedOrder,
                    NewActivityName = AccountsReceivableStandardActivities.DueDateMissed.Name
                });
            }

            return;
        }

        /// <summary>
        /// NOTE! STEPS MUST BE IN THIS ORDER!
        /// </summary>
        /// <param name="log"></param>
        /// <param name="datasetOperatorNotebook"></param>
        private static void AddDerivedAttributes(SuperLog log, ValdetorEnrichmentNotebook datasetOperatorNotebook)
        {

            // Each block first writes the static RequiredAttributes or RequiredActivities of the
            // attribute being derived and then adds its operator; these definitions are shared, so
            // every call rewrites the same static values. The steps run in dependency order: for
            // example TotalAmountValueBase must exist before WorkingCapitalImpact reads it.
            AccountsReceivableStandardAttributes.TotalAmountValueBase.RequiredAttributes = new string[] { AccountsReceivableStandardAttributes.TotalAmountValue.Name };
            // Converts the case-level total amount into log.BaseCurrency using the Currency case
            // attribute lifted earlier by the recommended attribute step; unlike AddNewOperator,
            // this call also receives the log.
            datasetOperatorNotebook.AddNewOperatorIfNotAlreadyThere(log, new OperatorConvertCurrencyToBaseAttribute()
            {
                //Beginning of Required Parameters
                AttributeName = AccountsReceivableStandardAttributes.TotalAmountValue.Name,
                CurrencyAttributeName = AccountsReceivableStandardAttributes.Currency.Name,
                NewCurrency = log.BaseCurrency,
                //End of Required Parameters
                NewAttributeName = AccountsReceivableStandardAttributes.TotalAmountValueBase.Name
            });

            // Same base currency conversion as above, applied to the cash discount amount, which
            // the recommended attribute step lifts onto the case.
            AccountsReceivableStandardAttributes.CashDiscountAmountBase.RequiredAttributes = new string[] { AccountsReceivableStandardAttributes.CashDiscountAmount.Name };
            datasetOperatorNotebook.AddNewOperatorIfNotAlreadyThere(log, new OperatorConvertCurrencyToBaseAttribute()
            {
                //Beginning of Required Parameters
                AttributeName = AccountsReceivableStandardAttributes.CashDiscountAmount.Name,
                CurrencyAttributeName = AccountsReceivableStandardAttributes.Currency.Name,
                NewCurrency = log.BaseCurrency,
                //End of Required Parameters
                NewAttributeName = AccountsReceivableStandardAttributes.CashDiscountAmountBase.Name
            });

            // InvoiceCreateDate depends on the ActivityTime attribute and on a CreateInvoice
            // activity being present.
            AccountsReceivableStandardAttributes.InvoiceCreateDate.RequiredAttributes = new string[] { AccountsReceivableStandardAttributes.ActivityTime.Name };
            AccountsReceivableStandardAttributes.InvoiceCreateDate.RequiredActivities = new string[] { AccountsReceivableStandardActivities.CreateInvoice.Name };

            // Takes ActivityTime from the first CreateInvoice event, so a case with several
            // creation events keeps the earliest one in sequence.
            datasetOperatorNotebook.AddNewOperator(new OperatorSelectSpecificActivityAttribute()
            {
                //Beginning of Required Parameters
                ActivityName = AccountsReceivableStandardActivities.CreateInvoice.Name,
                ActivityFirstOrLast = FirstOrLastEnum.First,
                ActivityAttributeName = AccountsReceivableStandardAttributes.ActivityTime.Name,
                //End of Required Parameters
                NewAttributeName = AccountsReceivableStandardAttributes.InvoiceCreateDate.Name
            });

            // Requires the event-level amount column (EventName), not the case-level one, because
            // the sum runs over individual payment events.
            AccountsReceivableStandardAttributes.TotalPaidAmount.RequiredAttributes = new string[] { AccountsReceivableStandardAttributes.TotalAmountValue.EventName };
            AccountsReceivableStandardAttributes.TotalPaidAmount.RequiredActivities = new string[] { AccountsReceivableStandardActivities.InvoicePaid.Name };

            // Sums the event-level amount over all InvoicePaid events and rounds to two decimals;
            // for example payments of 400 and 600.25 give 1000.25. A case with no InvoicePaid
            // event gets null rather than zero, so unpaid and zero-paid cases stay
            // distinguishable.
            datasetOperatorNotebook.AddNewOperatorIfNotAlreadyThere(log, new OperatorSumActivityValues()
            {
                //Required Parameters
                ColumnName = AccountsReceivableStandardAttributes.TotalAmountValue.EventName,
                ActivityName = AccountsReceivableStandardActivities.InvoicePaid.Name,
                DefaultValueIfActivityDoesNotExist = null,
                NumberOfDecimals = 2,
                //End of Required Parameters
                NewAttributeName = AccountsReceivableStandardAttributes.TotalPaidAmount.Name
            });

            // PaymentPercent needs TotalPaidAmount, so this step must stay after the summing
            // operator above.
            AccountsReceivableStandardAttributes.PaymentPercent.RequiredAttributes = new string[] { AccountsReceivableStandardAttributes.TotalPaidAmount.Name, AccountsReceivableStandardAttributes.TotalAmountValue.Name };

            // Divides the paid total by the invoice total and rounds to two decimals.
            datasetOperatorNotebook.AddNewOperatorIfNotAlreadyThere(log, new OperatorCasePercentAttributes()
            {
                //Beginning of Required Parameters
                NumeratorColumnName = AccountsReceivableStandardAttributes.TotalPaidAmount.Name,
                DenominatorColumnName = AccountsReceivableStandardAttributes.TotalAmountValue.Name,
                NumberOfDecimals = 2,
                //End of Required Parameters
                NewAttributeName = AccountsReceivableStandardAttributes.PaymentPercent.Name
            });

            // InvoicePaidDate needs ActivityTime and at least one InvoicePaid activity.
            AccountsReceivableStandardAttributes.InvoicePaidDate.RequiredAttributes = new string[] { AccountsReceivableStandardAttributes.ActivityTime.Name };
            AccountsReceivableStandardAttributes.InvoicePaidDate.RequiredActivities = new string[] { AccountsReceivableStandardActivities.InvoicePaid.Name };
            // Uses the last InvoicePaid event, unlike InvoiceCreateDate which uses the first
            // creation event, so a case paid in instalments gets the date of its final payment.
            datasetOperatorNotebook.AddNewOperator(new OperatorSelectSpecificActivityAttribute()
            {
                //Beginning of Required Parameters
                ActivityFirstOrLast = FirstOrLastEnum.Last,
                ActivityName = AccountsReceivableStandardActivities.InvoicePaid.Name,
                ActivityAttributeName = AccountsReceivableStandardAttributes.ActivityTime.Name,
                //End of Required Parameters
                NewAttributeName = AccountsReceivableStandardAttributes.InvoicePaidDate.Name
            });

            // PaymentTimeliness reads InvoicePaidDate, so it has to follow the operator above; it
            // in turn feeds PaymentCategory and WorkingCapitalImpact further down.
            AccountsReceivableStandardAttributes.PaymentTimeliness.RequiredAttributes = new string[] { AccountsReceivableStandardAttributes.DueDate.Name, AccountsReceivableStandardAttributes.InvoicePaidDate.Name };
            // Measures the gap from DueDate to InvoicePaidDate in whole days.
            datasetOperatorNotebook.AddNewOperator(new OperatorTimeDifference()
            {
                //Beginning of Required Parameters
                AttributeNameFirst = AccountsReceivableStandardAttributes.DueDate.Name,
                AttributeNameLast = AccountsReceivableStandardAttributes.InvoicePaidDate.Name,
                DurationType = TimeSpanDurationTypeEnum.Days,
                //End of Required Parameters
                NewAttributeName = AccountsReceivableStandardAttributes.PaymentTimeliness.Name
            });

            // A discount counts as offered only through both the amount and the date columns, so
            // both are listed as required.
            AccountsReceivableStandardAttributes.IsDiscountOffered.RequiredAttributes = new string[] { AccountsReceivableStandardAttributes.CashDiscountAmount.Name, AccountsReceivableStandardAttributes.DiscountDate.Name };

            // Flags cases where both CashDiscountAmount and DiscountDate are not null; a case
            // missing either one is not flagged.
            datasetOperatorNotebook.AddNewOperator(new OperatorNotNullCaseAtributes()
            {
                //Beginning of Required Parameters
                AttributeNames = new[]
                {
                    AccountsReceivableStandardAttributes.CashDiscountAmount.Name,
                    AccountsReceivableStandardAttributes.DiscountDate.Name,
                },
                //End of Required Parameters
                NewAttributeName = AccountsReceivableStandardAttributes.IsDiscountOffered.Name
            });

            // IsDiscountUsed needs InvoicePaidDate, so it must run after the paid-date operator.
            AccountsReceivableStandardAttributes.IsDiscountUsed.RequiredAttributes = new string[] { AccountsReceivableStandardAttributes.InvoicePaidDate.Name, AccountsReceivableStandardAttributes.DiscountDate.Name };
            // Compares DiscountDate (first column) with InvoicePaidDate (second column); for
            // example a discount date of the 10th and a last payment on the 8th satisfies greater
            // than or equal.
            datasetOperatorNotebook.AddNewOperator(new OperatorGreaterThanOrEqaulCaseAtributes()
            {
                //Beginning of Required Parameters
                ColumnName1 = AccountsReceivableStandardAttributes.DiscountDate.Name,
                ColumnName2 = AccountsReceivableStandardAttributes.InvoicePaidDate.Name,
                //End of Required Parameters
                NewAttributeName = AccountsReceivableStandardAttributes.IsDiscountUsed.Name
            });

            // An empty RequiredActivities array is written explicitly, so any earlier value on
            // this shared static definition is replaced.
            AccountsReceivableStandardAttributes.UsedDiscountValue.RequiredAttributes = new string[] { AccountsReceivableStandardAttributes.IsDiscountUsed.Name, AccountsReceivableStandardAttributes.CashDiscountAmount.Name };
            AccountsReceivableStandardAttributes.UsedDiscountValue.RequiredActivities = new string[] { };

            // Copies CashDiscountAmount into UsedDiscountValue only for cases whose IsDiscountUsed
            // equals true. ConditionFilter uses a nested object initializer, which sets properties
            // on the instance the operator already holds rather than assigning a new filter, so
            // that instance must exist after construction.
            datasetOperatorNotebook.AddNewOperator(new OperatorSelectCaseAttributeOnCondition()
            {
                //Beginning of Required Parameters
                Attribute = AccountsReceivableStandardAttributes.CashDiscountAmount,
                ConditionFilter =
                {
                    ColumnName = AccountsReceivableStandardAttributes.IsDiscountUsed.Name,
                    CompareMethod = CompareMethodEnum.Equal,
                    CompareValue = true
                },
                //End of Required Parameters
                NewAttributeName = AccountsReceivableStandardAttributes.UsedDiscountValue.Name
            });

            // Depends on UsedDiscountValue from the step above and on the Currency case attribute.
            AccountsReceivableStandardAttributes.UsedDiscountValueBase.RequiredAttributes = new string[] { AccountsReceivableStandardAttributes.UsedDiscountValue.Name, AccountsReceivableStandardAttributes.Currency.Name };
            // Converts the used discount into log.BaseCurrency, the same way as the total and
            // discount amounts.
            datasetOperatorNotebook.AddNewOperatorIfNotAlreadyThere(log, new OperatorConvertCurrencyToBaseAttribute()
            {
                //Beginning of Required Parameters
                AttributeName = AccountsReceivableStandardAttributes.UsedDiscountValue.Name,
                CurrencyAttributeName = AccountsReceivableStandardAttributes.Currency.Name,
                NewCurrency = log.BaseCurrency,
                //End of Required Parameters
                NewAttributeName = AccountsReceivableStandardAttributes.UsedDiscountValueBase.Name
            });

            // Requires both the creation and payment activities, since the duration is measured
            // between them.
            AccountsReceivableStandardAttributes.CreateInvoiceToInvoicePaid.RequiredActivities = new string[] { AccountsReceivableStandardActivities.CreateInvoice.Name, AccountsReceivableStandardActivities.InvoicePaid.Name };
            // Spans from the first CreateInvoice event to the last InvoicePaid event, so repeated
            // payments stretch the duration to the final one.
            datasetOperatorNotebook.AddNewOperator(new OperatorDurationBetweenActivities()
            {
                //Beginning of Required Parameters
                FirstActivityName = AccountsReceivableStandardActivities.CreateInvoice.Name,
                FirstActivityFirstOrLast = FirstOrLastEnum.First,
                SecondActivityName = AccountsReceivableStandardActivities.InvoicePaid.Name,
                SecondActivityFirstOrLast = FirstOrLastEnum.Last,
                //End of Required Parameters
                NewAttributeName = AccountsReceivableStandardAttributes.CreateInvoiceToInvoicePaid.Name
            });

            AccountsReceivableStandardAttributes.SendInvoiceToInvoicePaid.RequiredActivities = new string[] { AccountsReceivableStandardActivities.InvoicePaid.Name };
            // Measures InvoiceDocumentDate to InvoicePaidDate in hours rather than days, and
            // stores it as InvoiceDateToInvoicePaid.
            datasetOperatorNotebook.AddNewOperator(new OperatorTimeDifference()
            {
                //Beginning of Required Parameters
                AttributeNameFirst = AccountsReceivableStandardAttributes.InvoiceDocumentDate.Name,
                AttributeNameLast = AccountsReceivableStandardAttributes.InvoicePaidDate.Name,
                DurationType = TimeSpanDurationTypeEnum.Hours,
                //End of Required Parameters
                NewAttributeName = AccountsReceivableStandardAttributes.InvoiceDateToInvoicePaid.Name
            });

            // Needs both CreateInvoice and SendInvoice activities.
            AccountsReceivableStandardAttributes.CreateInvoiceToSendInvoice.RequiredActivities = new string[] { AccountsReceivableStandardActivities.CreateInvoice.Name, AccountsReceivableStandardActivities.SendInvoice.Name };
            // From the first CreateInvoice event to the last SendInvoice event.
            datasetOperatorNotebook.AddNewOperator(new OperatorDurationBetweenActivities()
            {
                //Beginning of Required Parameters
                FirstActivityName = AccountsReceivableStandardActivities.CreateInvoice.Name,
                FirstActivityFirstOrLast = FirstOrLastEnum.First,
                SecondActivityName = AccountsReceivableStandardActivities.SendInvoice.Name,
                SecondActivityFirstOrLast = FirstOrLastEnum.Last,
                //End of Required Parameters
                NewAttributeName = AccountsReceivableStandardAttributes.CreateInvoiceToSendInvoice.Name
            });

            AccountsReceivableStandardAttributes.SendInvoiceToInvoicePaid.RequiredActivities = new string[] { AccountsReceivableStandardActivities.SendInvoice.Name, AccountsReceivableStandardActivities.InvoicePaid.Name };
            // From the first SendInvoice event to the last InvoicePaid event.
            datasetOperatorNotebook.AddNewOperator(new OperatorDurationBetweenActivities()
            {
                //Beginning of Required Parameters
                FirstActivityName = AccountsReceivableStandardActivities.SendInvoice.Name,
                FirstActivityFirstOrLast = FirstOrLastEnum.First,
                SecondActivityName = AccountsReceivableStandardActivities.InvoicePaid.Name,
                SecondActivityFirstOrLast = FirstOrLastEnum.Last,
                //End of Required Parameters
                NewAttributeName = AccountsReceivableStandardAttributes.SendInvoiceToInvoicePaid.Name
            });

            AccountsReceivableStandardAttributes.PaymentCategory.RequiredAttributes = new string[] { AccountsReceivableStandardAttributes.DueDate.Name, AccountsReceivableStandardAttributes.InvoicePaidDate.Name, AccountsReceivableStandardAttributes.PaymentTimeliness.Name };
            // Receives the due date, the paid date and the timeliness value together to build the
            // category.
            datasetOperatorNotebook.AddNewOperator(new OperatorPaymentCategoryAttribute()
            {
                //Beginning of Required Parameters
                DueDateAttributeName = AccountsReceivableStandardAttributes.DueDate.Name,
                PaidDateAttributeName = AccountsReceivableStandardAttributes.InvoicePaidDate.Name,
                PaymentTimelinessAttributeName = AccountsReceivableStandardAttributes.PaymentTimeliness.Name,
                //End of Required Parameters
                NewAttributeName = AccountsReceivableStandardAttributes.PaymentCategory.Name
            });

            AccountsReceivableStandardAttributes.PaymentDifference.RequiredAttributes = new string[] { AccountsReceivableStandardAttributes.TotalPaidAmount.Name, AccountsReceivableStandardAttributes.TotalAmountValue.Name };
            // Computes TotalPaidAmount minus TotalAmountValue, rounded to two decimals; for
            // example 950 paid against 1000 invoiced gives -50, so underpayment comes out negative
            // and overpayment positive.
            datasetOperatorNotebook.AddNewOperatorIfNotAlreadyThere(log, new OperatorSubtractCaseAtributes()
            {
                //Beginning of Required Parameters       
                ColumnName = AccountsReceivableStandardAttributes.TotalPaidAmount.Name,
                MinusColumnName = AccountsReceivableStandardAttributes.TotalAmountValue.Name,
                NumberOfDecimals = 2,
                //End of Required Parameters
                NewAttributeName = AccountsReceivableStandardAttributes.PaymentDifference.Name
            });

            // Base conversion of the difference must follow the subtraction above.
            AccountsReceivableStandardAttributes.PaymentDifferenceBase.RequiredAttributes = new string[] { AccountsReceivableStandardAttributes.PaymentDifference.Name };
            // Uses the case Currency attribute to convert PaymentDifference into log.BaseCurrency.
            datasetOperatorNotebook.AddNewOperatorIfNotAlreadyThere(log, new OperatorConvertCurrencyToBaseAttribute()
            {
                //Beginning of Required Parameters
                AttributeName = AccountsReceivableStandardAttributes.PaymentDifference.Name,
                CurrencyAttributeName = AccountsReceivableStandardAttributes.Currency.Name,
                NewCurrency = log.BaseCurrency,
                //End of Required Parameters
                NewAttributeName = AccountsReceivableStandardAttributes.PaymentDifferenceBase.Name
            });

            AccountsReceivableStandardAttributes.WorkingCapitalImpact.RequiredAttributes = new string[] { AccountsReceivableStandardAttributes.PaymentTimeliness.Name, AccountsReceivableStandardAttributes.TotalAmountValueBase.Name };

            // Multiplies the listed attributes together with the constant -1, which flips the sign
            // of the product; for example 3 days and 200 in base currency give -600.
            datasetOperatorNotebook.AddNewOperatorIfNotAlreadyThere(log, new OperatorMultiplyCaseAtributes()
            {
                //Beginning of Required Parameters
                Constant = -1,
                AttributeNames = new[]
                {
                    AccountsReceivableStandardAttributes.PaymentTimeliness.Name,
                    AccountsReceivableStandardAttributes.TotalAmountValueBase.Name
                },
                //End of Required Parameters
                NewAttributeName = AccountsReceivableStandardAttributes.WorkingCapitalImpact.Name
            });

            // InvoiceCreatedBy needs the Resource attribute and a CreateInvoice activity.
            AccountsReceivableStandardAttributes.InvoiceCreatedBy.RequiredAttributes = new string[] { AccountsReceivableStandardAttributes.Resource.Name };
            AccountsReceivableStandardAttributes.InvoiceCreatedBy.RequiredActivities = new string[] { AccountsReceivableStandardActivities.CreateInvoice.Name };
            // Takes Resource from the first CreateInvoice event and marks the result as a derived
            // attribute.
            datasetOperatorNotebook.AddNewOperator(new CaseRepresentativeAttribute()
            {
                //Beginning of Required Parameters
                EventColumnName = AccountsReceivableStandardAttributes.Resource.Name,
                CaseRepresentativeActivityNames = new[] { AccountsReceivableStandardActivities.CreateInvoice.Name },
                CaseRepresentativeEventSelection = EventSelectionType.First,
                DerivedAttribute = true,
                //End of Required Parameters
                NewAttributeName = AccountsReceivableStandardAttributes.InvoiceCreatedBy.Name
            });

            // Same pattern as InvoiceCreatedBy, but bound to SendInvoice.
            AccountsReceivableStandardAttributes.InvoiceSentBy.RequiredAttributes = new string[] { AccountsReceivableStandardAttributes.Resource.Name };
            AccountsReceivableStandardAttributes.InvoiceSentBy.RequiredActivities = new string[] { AccountsReceivableStandardActivities.SendInvoice.Name };
            // Takes Resource from the first SendInvoice event, so the first sender is kept when an
            // invoice is sent more than once.
            datasetOperatorNotebook.AddNewOperator(new CaseRepresentativeAttribute()
            {
                //Beginning of Required Parameters
                EventColumnName = AccountsReceivableStandardAttributes.Resource.Name,
                CaseRepresentativeActivityNames = new[] { AccountsReceivableStandardActivities.SendInvoice.Name },
                CaseRepresentativeEventSelection = EventSelectionType.First,
                DerivedAttribute = true,
                //End of Required Parameters
                NewAttributeName = AccountsReceivableStandardAttributes.InvoiceSentBy.Name
            });


            // Invoice age depends only on the document date, with no activity needed.
            AccountsReceivableStandardAttributes.InvoiceAge.RequiredAttributes = new string[] { AccountsReceivableStandardAttributes.InvoiceDocumentDate.Name };
            AccountsReceivableStandardAttributes.InvoiceAge.RequiredActivities = new string[] { };

            // The literal token stands where a column name would go and is passed as the end
            // point, so age runs from the document date to the current date; no DurationType is
            // set, so the operator's own default unit applies.
            datasetOperatorNotebook.AddNewOperatorIfNotAlreadyThere(log, new OperatorTimeDifference()
            {
                //Beginning of Required Parameters
                AttributeNameFirst = AccountsReceivableStandardAttributes.InvoiceDocumentDate.Name,
                AttributeNameLast = "~~UseCurrentDate~~",
                //End of Required Parameters
                NewAttributeName = AccountsReceivableStandardAttributes.InvoiceAge.Name
            });

            // Needs only the DueDate case attribute.
            AccountsReceivableStandardAttributes.DaysTillDueDate.RequiredAttributes = new string[] { AccountsReceivableStandardAttributes.DueDate.Name };
            AccountsReceivableStandardAttributes.DaysTillDueDate.RequiredActivities = new string[] { };

            // The token is now the start point and DueDate the end point, the reverse of
            // InvoiceAge, so the span runs from today toward the due date; OperatorOverdueCategory
            // at the end of this method reads this column.
            datasetOperatorNotebook.AddNewOperatorIfNotAlreadyThere(log, new OperatorTimeDifference()
            {
                //Beginning of Required Parameters
                AttributeNameFirst = "~~UseCurrentDate~~",
                AttributeNameLast = AccountsReceivableStandardAttributes.DueDate.Name,
                //End of Required Parameters
                NewAttributeName = AccountsReceivableStandardAttributes.DaysTillDueDate.Name
            });

            // Counting changes needs only UpdateInvoice activities and no attribute.
            AccountsReceivableStandardAttributes.NumberOfChanges.RequiredAttributes = new string[] { };
            AccountsReceivableStandardAttributes.NumberOfChanges.RequiredActivities = new string[] { AccountsReceivableStandardActivities.UpdateInvoice.Name };
            // Counts UpdateInvoice events per case.
            datasetOperatorNotebook.AddNewOperatorIfNotAlreadyThere(log, new OperatorCountActivities()
            {
                //Mandatory Parameters
                ActivityNames = new string[] { AccountsReceivableStandardActivities.UpdateInvoice.Name },
                NewAttributeName = AccountsReceivableStandardAttributes.NumberOfChanges.Name
            });

            // The required activities list CreateInvoice and InvoicePaid, while the operator also
            // receives SendInvoice among its reference activities.
            AccountsReceivableStandardAttributes.ChangeTimeCategory.RequiredAttributes = new string[] { };
            AccountsReceivableStandardAttributes.ChangeTimeCategory.RequiredActivities = new string[] { AccountsReceivableStandardActivities.CreateInvoice.Name, AccountsReceivableStandardActivities.InvoicePaid.Name };
            // Receives the three milestone activities and the UpdateInvoice activity separately,
            // so updates can be placed relative to those milestones.
            datasetOperatorNotebook.AddNewOperatorIfNotAlreadyThere(log, new OperatorUpdateCategorization()
            {
                //Mandatory Parameters
                ActivityNames = new string[] { AccountsReceivableStandardActivities.CreateInvoice.Name, AccountsReceivableStandardActivities.SendInvoice.Name, AccountsReceivableStandardActivities.InvoicePaid.Name },
                UpdateActivityNames = new string[] { AccountsReceivableStandardActivities.UpdateInvoice.Name },
                NewAttributeName = AccountsReceivableStandardAttributes.ChangeTimeCategory.Name
            });

            // Needs both the document date and the due date on the case.
            AccountsReceivableStandardAttributes.InvoiceDateToDueDate.RequiredAttributes = new string[] { AccountsReceivableStandardAttributes.InvoiceDocumentDate.Name, AccountsReceivableStandardAttributes.DueDate.Name };
            // Measures from InvoiceDocumentDate to DueDate in days; for example a document dated
            // 30 days before its due date gives a span of 30 days.
            datasetOperatorNotebook.AddNewOperator(new OperatorTimeDifference()
            {
                //Beginning of Required Parameters
                AttributeNameFirst = AccountsReceivableStandardAttributes.InvoiceDocumentDate.Name,
                AttributeNameLast = AccountsReceivableStandardAttributes.DueDate.Name,
                DurationType = TimeSpanDurationTypeEnum.Days,
                //End of Required Parameters
                NewAttributeName = AccountsReceivableStandardAttributes.InvoiceDateToDueDate.Name
            });

            AccountsReceivableStandardAttributes.TotalPaidAmountBase.RequiredAttributes = new string[] { AccountsReceivableStandardAttributes.TotalPaidAmount.Name };

            // Converts the paid total into log.BaseCurrency using the case Currency.
            datasetOperatorNotebook.AddNewOperatorIfNotAlreadyThere(log, new OperatorConvertCurrencyToBaseAttribute()
            {
                //Beginning of Required Parameters
                AttributeName = AccountsReceivableStandardAttributes.TotalPaidAmount.Name,
                CurrencyAttributeName = AccountsReceivableStandardAttributes.Currency.Name,
                NewCurrency = log.BaseCurrency,
                //End of Required Parameters
                NewAttributeName = AccountsReceivableStandardAttributes.TotalPaidAmountBase.Name
            });

            // Uses the same inputs and formula as PaymentDifference, stored under a second
            // attribute name.
            AccountsReceivableStandardAttributes.DifferenceInvoiceToPaid.RequiredAttributes = new string[] { AccountsReceivableStandardAttributes.TotalPaidAmount.Name, AccountsReceivableStandardAttributes.TotalAmountValue.Name };
            // TotalPaidAmount minus TotalAmountValue, two decimals.
            datasetOperatorNotebook.AddNewOperatorIfNotAlreadyThere(log, new OperatorSubtractCaseAtributes()
            {
                //Beginning of Required Parameters       
                ColumnName = AccountsReceivableStandardAttributes.TotalPaidAmount.Name,
                MinusColumnName = AccountsReceivableStandardAttributes.TotalAmountValue.Name,
                NumberOfDecimals = 2,
                //End of Required Parameters
                NewAttributeName = AccountsReceivableStandardAttributes.DifferenceInvoiceToPaid.Name
            });

            // Base conversion must follow the subtraction above.
            AccountsReceivableStandardAttributes.DifferenceInvoiceToPaidBase.RequiredAttributes = new string[] { AccountsReceivableStandardAttributes.DifferenceInvoiceToPaid.Name };
            // Converts DifferenceInvoiceToPaid into log.BaseCurrency.
            datasetOperatorNotebook.AddNewOperatorIfNotAlreadyThere(log, new OperatorConvertCurrencyToBaseAttribute()
            {
                //Beginning of Required Parameters
                AttributeName = AccountsReceivableStandardAttributes.DifferenceInvoiceToPaid.Name,
                CurrencyAttributeName = AccountsReceivableStandardAttributes.Currency.Name,
                NewCurrency = log.BaseCurrency,
                //End of Required Parameters
                NewAttributeName = AccountsReceivableStandardAttributes.DifferenceInvoiceToPaidBase.Name
            });

            // Receives UpdateInvoice as the activity from which touchless status is judged.
            datasetOperatorNotebook.AddNewOperatorIfNotAlreadyThere(log, new OperatorTouchlessInvoice()
            {
                //Mandatory Parameters
                ActivityName = AccountsReceivableStandardActivities.UpdateInvoice.Name,
                NewAttributeName = AccountsReceivableStandardAttributes.TouchlessInvoice.Name,
            });

            // Only derived when the incoming log has no Refund column, checked against the log as
            // passed to this method; a negative invoice total then marks a refund, for example
            // -120 gives true and 0 gives false.
            if (!log.HasColumn(AccountsReceivableStandardAttributes.Refund.Name))
            {
                datasetOperatorNotebook.AddNewOperatorIfNotAlreadyThere(log, new OperatorCaseAttributeCompare()
                {
                    //Mandatory Parameters
                    ColumnName = AccountsReceivableStandardAttributes.TotalAmountValue.Name,
                    CompareMethod = CompareMethodEnum.LessThan,
                    CompareValue = 0,
                    NewAttributeName = AccountsReceivableStandardAttributes.Refund.Name
                });
            }

            // Only derived when the log lacks IsCancelled; the flag is then based on whether the
            // case contains a CancelInvoice activity.
            if (!log.HasColumn(AccountsReceivableStandardAttributes.IsCancelled.Name))
            {
                datasetOperatorNotebook.AddNewOperatorIfNotAlreadyThere(log, new OperatorContainsActivity()
                {
                    //Mandatory Parameters     
                    ActivityName = AccountsReceivableStandardActivities.CancelInvoice.Name,
                    NewAttributeName = AccountsReceivableStandardAttributes.IsCancelled.Name
                });
            }

            // Same pattern as IsCancelled, based on a DeleteInvoice activity.
            if (!log.HasColumn(AccountsReceivableStandardAttributes.IsDeleted.Name))
            {
                datasetOperatorNotebook.AddNewOperatorIfNotAlreadyThere(log, new OperatorContainsActivity()
                {
                    //Mandatory Parameters     
                    ActivityName = AccountsReceivableStandardActivities.DeleteInvoice.Name,
                    NewAttributeName = AccountsReceivableStandardAttributes.IsDeleted.Name
                });
            }

            // KilledInvoice combines IsCancelled and IsDeleted with OR, so it must come after both
            // flags above; a case that is either cancelled or deleted is marked.
            datasetOperatorNotebook.AddNewOperatorIfNotAlreadyThere(log, new OperatorOrCaseAtributes()
            {
                //Mandatory Parameters     
                AttributeNames = new[]
                {
                    AccountsReceivableStandardAttributes.IsCancelled.Name,
                    AccountsReceivableStandardAttributes.IsDeleted.Name
                },
                //Optional
                NewAttributeName = AccountsReceivableStandardAttributes.KilledInvoice.Name
            });

            AccountsReceivableStandardAttributes.TotalAmountValueBase.RequiredAttributes = new string[] { AccountsReceivableStandardAttributes.TotalAmountValue.EventName };
            // Converts the event-level amount into an event-level base currency column, using the
            // EventName forms of both source and target.
            datasetOperatorNotebook.AddNewOperatorIfNotAlreadyThere(log, new OperatorConvertCurrencyToBaseAttribute()
            {
                //Beginning of Required Parameters
                AttributeName = AccountsReceivableStandardAttributes.TotalAmountValue.EventName,
                CurrencyAttributeName = AccountsReceivableStandardAttributes.Currency.Name,
                NewCurrency = log.BaseCurrency,
                //End of Required Parameters
                NewAttributeName = AccountsReceivableStandardAttributes.TotalAmountValueBase.EventName
            });

            datasetOperatorNotebook.AddNewOperatorIfNotAlreadyThere(log, new OperatorOverdueCategory()
            {
                //Mandatory Parameters
                DaysTillDueDateColumnName = AccountsReceivableStandardAttributes.DaysTillDueDate.Name,
            });
        }




        /// <summary>
        /// This method executed the SetCaseAttribute for Mandatory Attributes. These are ones that are you are implementing and are a requirment of Accounts Receivable.
        /// </summary>
        /// <param name="log"></param>
        /// <param name="datasetOperatorNotebook"></param>
        /// <param name="standardActivities"></param>
        /// <param name="selectLast"></param>
        private static void SetCaseRepresentativeMandatoryAttributes(
            SuperLog log,
            ValdetorEnrichmentNotebook datasetOperatorNotebook,
            string[] standardActivities,
            bool selectLast = false)
        {
            //Mandatory Case Representative Attributes
            datasetOperatorNotebook.RenameAndCreateCaseAttribute(log, AccountsReceivableStandardAttributes.Customer, standardActivities, EventSelectionType.Last, selectLast);
            // Every mandatory attribute uses the last matching event among the given activities;
            // selectLast is passed through from the caller, who keeps the default false.
            datasetOperatorNotebook.RenameAndCreateCaseAttribute(log, AccountsReceivableStandardAttributes.DueDate, standardActivities, EventSelectionType.Last, selectLast);
            datasetOperatorNotebook.RenameAndCreateCaseAttribute(log, AccountsReceivableStandardAttributes.TotalAmountValue, standardActivities, EventSelectionType.Last, selectLast);
            datasetOperatorNotebook.RenameAndCreateCaseAttribute(log, AccountsReceivableStandardAttributes.InvoiceNumber, standardActivities, EventSelectionType.Last, selectLast);
            datasetOperatorNotebook.RenameAndCreateCaseAttribute(log, AccountsReceivableStandardAttributes.InvoiceDocumentDate, standardActivities, EventSelectionType.Last, selectLast);
        }

        /// <summary>
        /// This method executed the SetCaseAttribute for Recommended Attributes. These are ones that are you are implementing and are a requirment of Accounts Receivable.
        /// </summary>
        /// <param name="log"></param>
        /// <param name="datasetOperatorNotebook"></param>
        /// <param name="standardActivities"></param>
        /// <param name="selectLast"></param>
        private static void SetCaseRepresentativeRecommendedAttributes(
            SuperLog log,
            ValdetorEnrichmentNotebook datasetOperatorNotebook,
            string[] standardActivities,
            bool selectLast = false)
        {
            //Recomended Case Representative Attributes
            //Overriding selectLast = true for ExtractionVersion
            datasetOperatorNotebook.RenameAndCreateCaseAttribute(log, AccountsReceivableStandardAttributes.ExtractionVersion, standardActivities, EventSelectionType.Last, true);
            // Apart from ExtractionVersion, which forces true just above, every recommended
            // attribute passes the caller's selectLast value through.
            datasetOperatorNotebook.RenameAndCreateCaseAttribute(log, AccountsReceivableStandardAttributes.PaymentTerms, standardActivities, EventSelectionType.Last, selectLast);
            datasetOperatorNotebook.RenameAndCreateCaseAttribute(log, AccountsReceivableStandardAttributes.Currency, standardActivities, EventSelectionType.Last, selectLast);
            datasetOperatorNotebook.RenameAndCreateCaseAttribute(log, AccountsReceivableStandardAttributes.DiscountRate, standardActivities, EventSelectionType.Last, selectLast);
            datasetOperatorNotebook.RenameAndCreateCaseAttribute(log, AccountsReceivableStandardAttributes.CashDiscountAmount, standardActivities, EventSelectionType.Last, selectLast);
            datasetOperatorNotebook.RenameAndCreateCaseAttribute(log, AccountsReceivableStandardAttributes.DiscountDate, standardActivities, EventSelectionType.Last, selectLast);

            // Department is lifted with the same activities and last-event selection as the other
            // recommended attributes.
            datasetOperatorNotebook.RenameAndCreateCaseAttribute(log, AccountsReceivableStandardAttributes.Department, standardActivities, EventSelectionType.Last, selectLast);

            // Customer location attributes, lifted from the same invoice events.
            datasetOperatorNotebook.RenameAndCreateCaseAttribute(log, AccountsReceivableStandardAttributes.CustomerRegion, standardActivities, EventSelectionType.Last, selectLast);
            datasetOperatorNotebook.RenameAndCreateCaseAttribute(log, AccountsReceivableStandardAttributes.CustomerCountry, standardActivities, EventSelectionType.Last, selectLast);
            datasetOperatorNotebook.RenameAndCreateCaseAttribute(log, AccountsReceivableStandardAttributes.CustomerState, standardActivities, EventSelectionType.Last, selectLast);
            datasetOperatorNotebook.RenameAndCreateCaseAttribute(log, AccountsReceivableStandardAttributes.CustomerCity, standardActivities, EventSelectionType.Last, selectLast);

            // Company location and identity attributes, lifted the same way.
            datasetOperatorNotebook.RenameAndCreateCaseAttribute(log, AccountsReceivableStandardAttributes.CompanyRegion, standardActivities, EventSelectionType.Last, selectLast);
            datasetOperatorNotebook.RenameAndCreateCaseAttribute(log, AccountsReceivableStandardAttributes.CompanyCountry, standardActivities, EventSelectionType.Last, selectLast);
            datasetOperatorNotebook.RenameAndCreateCaseAttribute(log, AccountsReceivableStandardAttributes.Company, standardActivities, EventSelectionType.Last, selectLast);

            // Tax and freight amounts, taken from the last matching invoice event.
            datasetOperatorNotebook.RenameAndCreateCaseAttribute(log, AccountsReceivableStandardAttributes.Tax, standardActivities, EventSelectionType.Last, selectLast);
            datasetOperatorNotebook.RenameAndCreateCaseAttribute(log, AccountsReceivableStandardAttributes.Freight, standardActivities, EventSelectionType.Last, selectLast);

            // Refund, IsCancelled and IsDeleted may be lifted here; AddDerivedAttributes decides
            // whether to derive them by checking the incoming log for these columns.
            datasetOperatorNotebook.RenameAndCreateCaseAttribute(log, AccountsReceivableStandardAttributes.Refund, standardActivities, EventSelectionType.Last, selectLast);
            datasetOperatorNotebook.RenameAndCreateCaseAttribute(log, AccountsReceivableStandardAttributes.IsCancelled, standardActivities, EventSelectionType.Last, selectLast);
            datasetOperatorNotebook.RenameAndCreateCaseAttribute(log, AccountsReceivableStandardAttributes.IsDeleted, standardActivities, EventSelectionType.Last, selectLast);
        }

        /// <summary>
        /// Lifts FullyPaid onto the case from the given payment activities, always passing true for
        /// the selectLast argument since this method has no such parameter.
        /// </summary>
        private static void SetCaseRepresentativePaymentAttributes(
            SuperLog log,
            ValdetorEnrichmentNotebook datasetOperatorNotebook,
            string[] standardActivities)
        {
            //Overriding selectLast = true for these attributes
            datasetOperatorNotebook.RenameAndCreateCaseAttribute(log, AccountsReceivableStandardAttributes.FullyPaid, standardActivities, EventSelectionType.Last, true);


        }

    }
}
