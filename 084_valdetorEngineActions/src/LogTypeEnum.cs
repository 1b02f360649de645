/*
 * Log severity kinds numbered from one, so a default zero matches none.
 */
using System;

namespace valdetor.Engine.Actions
{
	public enum LogTypeEnum
	{
		Information = 1,
		Error = 2,
		Exception = 3,
		Warning = 4
	}
}
