/*
 * Holds the procurement standard's name as one string constant.
 */
namespace valdetor.Engine.Standards.Procurement
{
    public static class ProcurementConstants
    {
        public const string Procurement = "Procurement";
    }
}
