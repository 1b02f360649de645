/*
 * Base for calculators; SetDatabaseCalculatorInformation stores a DatabaseCalculatorInformation in
 * a protected field for derived classes to use.
 */
using valdetor.Engine.FilterAndCalculator.Calculator.Database;


namespace valdetor.Engine.FilterAndCalculator.Calculator
{
    public class CalculatorBase
    {
        protected DatabaseCalculatorInformation _databaseCalculatorInformation;
        public void SetDatabaseCalculatorInformation(DatabaseCalculatorInformation information)
        {
            _databaseCalculatorInformation = information;
        }
    }
}
