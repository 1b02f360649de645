namespace valdetor.Api.Dto
{
    /// <summary>
    /// Constants used by the Web API and the services project
    /// </summary>
    public static class ApiConstants
    {
        /// <summary>
        /// The message size allowed by the API
        /// </summary>
        public const int RequestSizeLimit = (int)100 * 1024 * 1024;
    }
}
