/*
 * FluentValidation rules for the duplicate-invoice calculator: the invoice amount, vendor, invoice
 * date and invoice number column names must each be non-null and non-empty. The due-date column is
 * not checked.
 */
using FluentValidation;
using valdetor.Engine.FilterAndCalculator.Calculator.AccountsPayable;

namespace valdetor.CalculatorViews.Advanced.DuplicateInvoices
{
    public class CalculatorDuplicateInvoicesValidator : AbstractValidator<CalculatorDuplicateInvoices>
    {
        public CalculatorDuplicateInvoicesValidator()
        {
            RuleFor(f => f.InvoiceAmountColumnName).NotNull().NotEmpty();

            RuleFor(f => f.VendorColumnName).NotNull().NotEmpty();

            RuleFor(f => f.InvoiceDateColumnName).NotNull().NotEmpty();

            RuleFor(f => f.InvoiceNumberColumnName).NotNull().NotEmpty();
        }
    }
}
