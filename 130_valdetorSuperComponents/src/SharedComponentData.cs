using System.Globalization;

namespace valdetor.Super.Components
{
    /// <summary>
    /// Data the Super components share within one session: the browser's locale, used for number
    /// and date formatting. Until the application state sets it, the current culture's name.
    /// </summary>
    public class SharedComponentData
    {
        public string BrowserLocal { get; private set; } = CultureInfo.CurrentCulture.Name;

        public void SetLocal(string local)
        {
            if (!string.IsNullOrWhiteSpace(local))
            {
                BrowserLocal = local;
            }
        }
    }
}
