/*
 * Declares a result class with no members, so its instances carry no data.
 */
namespace dorroNix.cyraNex
{
    public class SyncDirResult
    {

    }
}
