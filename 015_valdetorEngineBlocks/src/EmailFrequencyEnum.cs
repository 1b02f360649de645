namespace valdetor.Engine.Blocks
{
    /// <summary>
    /// An Enumeration of the email Frequency options when sending a dashboard via email
    /// </summary>
    public enum EmailFrequencyEnum
    {
        /// <summary>
        /// Email the dashboard 1 time only
        /// </summary>
        noemail = 0,

        /// <summary>
        /// Email the Dashboard every day (Daily)
        /// </summary>
        daily = 1,

        /// <summary>
        /// Email the Dashboard every Week
        /// </summary>
        weekly = 2,

        /// <summary>
        /// Email the Dashboard every Month
        /// </summary>
        monthly = 3,
    }
}
