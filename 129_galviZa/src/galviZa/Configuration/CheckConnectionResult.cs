namespace galviZa.Configuration
{
    /// <summary>
    /// Contains the result of a database connection check operation
    /// </summary>
    public class CheckConnectionResult
    {
        /// <summary>
        /// Gets or sets whether the server connection check was successful
        /// </summary>
        public bool CheckServerSuccess { get; set; }

        /// <summary>
        /// Gets or sets whether the database connection check was successful
        /// </summary>
        public bool CheckDatabaseSuccess { get; set; }

        /// <summary>
        /// Gets or sets whether valdetor Studio tables exist in the database
        /// </summary>
        public bool DoTablesExist { get; set; }
    }
}
