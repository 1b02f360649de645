/*
 * Wraps one search filter as a string array; NetSuiteTableSearchOptions holds a list of them.
 */
namespace valdetor.Gateway.Models.TableOptions.NetSuite
{
    public class NetSuiteSearchFilter
    {
        public string[] Filter { get; set; }
    }
}
