namespace valdetor.Engine.Standards.AccountsPayable
{
    /// <summary>
    /// Class with the accounts pay able text constants
    /// </summary>
    public static class AccountsPayableConstants
    {
        /// <summary>
        /// Accounts Payable Text
        /// </summary>
        public const string AccountsPayable = "AccountsPayable";
    }
}
