/*
 * Declares an empty internal DefaultAzureCredential type with a parameterless constructor.
 */
using Azure.Core;

namespace valdetor.Engine.AzureHelpers
{
	internal class DefaultAzureCredential
	{
		public DefaultAzureCredential ()
		{
		}
	}
}
