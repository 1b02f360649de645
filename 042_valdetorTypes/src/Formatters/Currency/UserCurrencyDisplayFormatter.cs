
/*
 * Renders decimal, double and float amounts with the standard "C" currency format in the culture
 * of the option given at construction. Without an option, each overload returns an empty string.
 */
namespace valdetor.Types.Formatters.Currency
{
	public class UserCurrencyDisplayFormatter : CurrencyDisplayFormatter
	{
		private readonly DisplayFormatterOption _option;

		public UserCurrencyDisplayFormatter(DisplayFormatterOption option) => _option = option;

		public override string Format(decimal value)
		{
			if (_option != null)
				return value.ToString("C", _option.Culture);
			return string.Empty;
		}

		public override string Format(double value)
		{
			if (_option != null)
				return value.ToString("C", _option.Culture);
			return string.Empty;
		}

		public override string Format(float value)
		{
			if (_option != null)
				return value.ToString("C", _option.Culture);
			return string.Empty;
		}
	}
}
