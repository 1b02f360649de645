/*
 * Checks that an OperatorFindDuplicateInvoices has all four column names set; the editor turns
 * each failure into a validation message.
 */
using FluentValidation;
using valdetor.Engine.Enrichment.Operators.Apps;

namespace valdetor.DatasetOperatorViews.Case.DuplicateInvoices
{
    public class DuplicateInvoicesValidator : AbstractValidator<OperatorFindDuplicateInvoices>
    {
        public DuplicateInvoicesValidator()
        {
            // Under the default cascade mode a null name fails both NotNull and NotEmpty and gives
            // two messages.
            RuleFor(f => f.InvoiceAmountColumnName).NotNull().NotEmpty();
            RuleFor(f => f.VendorColumnName).NotNull().NotEmpty();
            RuleFor(f => f.InvoiceDateColumnName).NotNull().NotEmpty();
            RuleFor(f => f.InvoiceNumberColumnName).NotNull().NotEmpty();
        }
    }
}
