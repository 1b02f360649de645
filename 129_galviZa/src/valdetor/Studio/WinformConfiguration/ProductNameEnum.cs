/*
 * Enumerates two product names, galviZa and cyraNexEnterprise, as enum values.
 */
namespace valdetor.Studio.WinformConfiguration
{
    public enum ProductNameEnum
    {
        galviZa,
        cyraNexEnterprise
    }
}
