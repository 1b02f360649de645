namespace valdetor.Engine.Model.Super
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using valdetor.SuperWriter;

    /// <summary>
    /// A super activity, which is the link between the set of activities that reference a single attribute and what that attribute represents.
    /// Think of activities in to IDs, where multiple attributes or IDs are consolidated into a single activity.
    /// Think of double offices where Syracuse and Toronto might both be represented as a single double office.
    /// </summary>
    public class SuperActivity
    {
        /// <summary>
        /// Defaults to true, and files of version 1 keep this default because they do not carry the
        /// flag.
        /// </summary>
        public bool UseInVariantCalculation { get; set; } = true;
        /// <summary>
        /// Initializes a new instance of the <see cref="SuperActivity"/> class.
        /// </summary>
        public SuperActivity()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SuperActivity"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        public SuperActivity(string name)
        {
            Name = name;
        }

        /// <summary>
        /// Gets or sets the name of the activity.
        /// </summary>
        /// <value>
        /// The name of the activity.
        /// </value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the display name of the activity.
        /// </summary>
        /// <value>
        /// The display name.
        /// </value>
        public string DisplayName { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is derived.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is derived; otherwise, <c>false</c>.
        /// </value>
        /// <remarks>
        /// If this is set to true the derived activity names and derived columns values are valid.
        /// </remarks>
        public bool IsDerived { get; set; }

        /// <summary>
        /// Gets or sets the derived column names. This list will only be populated if the IsDerived is set to true. MOst individual activities will have a null value.
        /// </summary>
        /// <value>
        /// The derived column names.
        /// </value>
        public string[] DerivedColumnNames { get; set; }

        /// <summary>
        /// Gets or sets the derived activity names. This list will only be populated if the IsDerived is set to true. MOst individual activities will have a null value.
        /// </summary>
        /// <value>
        /// The derived activity names.
        /// </value>
        public string[] DerivedActivityNames { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is to be treated as a group rather than separate activities.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is a group; otherwise, <c>false</c>.
        /// </value>
        public bool GroupAsOne { get; set; }

        /// <summary>
        /// Saves to file.
        /// </summary>
        /// <param name="saveStream">The save stream.</param>
        public void SaveToSTream(Stream saveStream)
        {
            // A new writer is wrapped around the caller's stream; the stream stays owned by the
            // caller.
            var writer = new SuperBinaryWriter(saveStream);
            // Raise this version whenever a field is appended, and read the new field in
            // LoadFromStream only for that version and later.
            var version = 2;

            // The field order here must match LoadFromStream exactly, since the format has no
            // field names.
            writer.Write(version);
            // Name and DisplayName go through the null-aware write so that a null survives the
            // round trip as null.
            writer.WriteUsingNull(Name, typeof(string));
            writer.WriteUsingNull(DisplayName, typeof(string));
            writer.Write(IsDerived);
            // GroupAsOne is not written, so it returns to false after a save and load.
            writer.Write(DerivedColumnNames);
            writer.Write(DerivedActivityNames);
            // Version 2: Added UseInVariantCalculation
            writer.Write(UseInVariantCalculation);
        }

        /// <summary>
        /// Loads from file.
        /// </summary>
        /// <param name="stream">The stream.</param>
        public void LoadFromStream(Stream stream)
        {
            var reader = new SuperBinaryReader(stream);
            var version = reader.ReadInt32();
            Name = reader.ReadUsingNull(typeof(string)) as string;
            DisplayName = reader.ReadUsingNull(typeof(string)) as string;
            IsDerived = reader.ReadBoolean();
            DerivedColumnNames = reader.ReadStringArray();
            // Fields up to this point exist in every version; only fields added later may be
            // guarded by the version check.
            DerivedActivityNames = reader.ReadStringArray();
            // Version 2: Added UseInVariantCalculation
            if (version >= 2)
            {
                UseInVariantCalculation = reader.ReadBoolean();
            }
        }

        /// <summary>
        /// If this is a composite super activity, this will return the string array containing all of the individual activity names.
        /// </summary>
        /// <param name="log">The log.</param>
        /// <returns></returns>
        public string[] GetActivityNamesExpanded(SuperLog log)
        {
            // Only names found as columns in the log are kept, each followed by that column's own
            // derived names; the result is an empty array when DerivedColumnNames is null.
            var list = new List<string>();
            if (DerivedColumnNames != null)
            {
                foreach (var columnName in DerivedColumnNames)
                {
                    if (log.HasColumn(columnName))
                    {
                        list.Add(columnName);

                        var column = log.GetColumn(columnName);
                        if (column?.DerivedColumnNames != null)
                        {
                            // Only one level is expanded, so derived names of these nested columns
                            // are not followed further.
                            list.AddRange(column.DerivedColumnNames);
                        }
                    }
                }
            }
            return list.ToArray();
        }
    }
}
