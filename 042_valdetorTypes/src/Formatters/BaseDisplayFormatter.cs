/*
 * Base for display formatters: subclasses supply Format for any object, may reuse the text
 * formatter built at construction, and by default accept every non-null value.
 */
using valdetor.Types.Formatters.Text;

namespace valdetor.Types.Formatters
{
    public abstract class BaseDisplayFormatter : IDisplayFormatter, IDisplayFormatter<object>
    {
        protected readonly IDisplayFormatter _defaultFormatter;

        public BaseDisplayFormatter()
        {
            _defaultFormatter = new TextDisplayFormatter();
        }

        public abstract string Format(object value);

        public virtual bool IsValidType(object value)
        {
            return value != null;
        }
    }
}
