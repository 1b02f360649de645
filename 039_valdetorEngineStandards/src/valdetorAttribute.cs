using valdetor.Engine.Model;
using valdetor.Engine.Types;
using System;

namespace valdetor.Engine.Standards
{
    /// <summary>
    /// For Internal Standards support only
    /// </summary>
    public class ValdetorAttribute
    {
        public string Name { get; set; }

        public string DisplayName { get; set; }

        public bool IsMandatory { get; set; }

        public AttributeType Type { get; set; }

        public TypeEnum DataType { get; set; }

        /// <summary>
        /// Unlike ValdetorActivity, this array has no default, so it stays null unless an
        /// initializer sets it.
        /// </summary>
        public string[] RequiredAttributes { get; set; }

        public string[] RequiredActivities { get; set; }

        /// <summary>
        /// Derived name of the event column that tracks changes to this attribute; for Name
        /// "Quantity" it gives "Quantity_Activity".
        /// </summary>
        public string EventName
        {
            get
            {
                return Name + "_Activity";
            }
        }

        /// <summary>
        /// Display counterpart of EventName; DisplayName "Item Cost" gives "Item Cost Activity".
        /// </summary>
        public string EventDisplayName
        {
            get
            {
                return DisplayName + " Activity";
            }
        }

        public bool IsCaseRepresentative { get; set; }

        public bool IsHidden { get; set; }

        public bool IsDerived { get; set; }

        public DisplayFormatEnum DisplayFormat { get; set; }
    }
}
