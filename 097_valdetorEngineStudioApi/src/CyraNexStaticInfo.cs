namespace valdetor.Engine.StudioApi
{
    internal class CyraNexStaticInfo
    {
        /// <summary>
        /// This is a process-wide setting. While it is null, ValdetorApiClient uses its built-in
        /// base URL.
        /// </summary>
        public static string ApiBaseUrl { get; set; }
    }
}
