/*
 * Pairs a BaseBlock with a selection flag and an icon class string, with no behavior of its own.
 */
using Microsoft.AspNetCore.Components;
using valdetor.Engine.Blocks;

namespace valdetor.Studio.Shared.Models
{
	public class BaseBlockSideBarItem
	{
		public BaseBlock Block { get; set; }

		public bool IsSelected { get; set; }

		public string IconClass { get; set; }

	}
}
