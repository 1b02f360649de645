using System;
using System.Collections.Generic;

namespace valdetor.Shared.Services.Copy
{
    /// <summary>
    /// Base interface for all information that is copyable from one project to the next
    /// </summary>
    public interface ICopy
    {
	    /// <summary>
	    /// The unique id for the object, that is used to identify this unique thing. It also tells us that we are copyable.
	    /// </summary>
	    Guid Id { get; }

	    /// <summary>
	    /// The user given name for the object itself
	    /// </summary>
	    string Name { get; }

	    /// <summary>
	    /// The Date when the object was copied
	    /// </summary>
	    DateTime CopiedOn { get; }

	    /// <summary>
	    /// The minor version number of the object, to track data structure changes etc.
	    /// </summary>
	    int Version { get; }

	    /// <summary>
	    /// A dictionary of name string metadata values that the object can use to provide information about itself, or the
	    /// location from which it was downloaded etc.
	    /// </summary>
	    Dictionary<string, string> Metadata { get; }

    }
}
