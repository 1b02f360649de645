/*
 * Serializable exception internal to this assembly, with constructors taking nothing, a message,
 * or a message and an inner exception.
 */
using System;

namespace valdetor.Engine.FilterAndCalculator.Calculator
{
	[Serializable]
	internal class CalculatorException : Exception
	{
		public CalculatorException()
		{
		}

		public CalculatorException(string message) : base(message)
		{
		}

		public CalculatorException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}
}
