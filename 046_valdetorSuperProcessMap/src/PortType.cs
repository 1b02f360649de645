/*
 * Two port kinds, in and out, as plain enum values.
 */
namespace valdetor.Super.ProcessMap;

public enum PortType
{
    InPort,
    OutPort
}
