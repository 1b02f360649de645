namespace valdetor.Authorization
{
    /// <summary>
    /// Class that provides a authentication object that contains a username and password.
    /// </summary>
    public record AuthInfo(string Username, string Password)
    {
    }
}
