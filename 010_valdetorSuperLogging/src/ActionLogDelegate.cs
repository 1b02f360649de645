/*
 * Signature for ActionLogEvent handlers, which receive each item passed to LogAction.
 */
namespace valdetor.SuperLogging
{
	public delegate void ActionLogDelegate(ActionLogItems actionLogItems);
}
