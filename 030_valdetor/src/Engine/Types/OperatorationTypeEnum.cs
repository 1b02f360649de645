/*
 * Names four arithmetic operations, with Unknown as the zero default.
 */
namespace valdetor.Engine.Types
{
    public enum OperatorationTypeEnum
    {
        Unknown = 0,
        Add = 1,
        Subtract = 2,
        Multiply = 3,
        Divide = 4

    }
}
