/*
 * Records a hex colour string under a caller-supplied Guid, stamped with local time at
 * construction. Only HexValue can change afterwards.
 */
using System;

namespace valdetor.Studio.ApplicationThemeManager
{
    public record SuperColor
    {
        public Guid Id { get; private set; }

        public string HexValue { get; set; }

        public DateTime CreatedDate { get; private set; }

        public SuperColor(Guid id, string hexValue)
        {
            this.Id = id;
            this.HexValue = hexValue;
            this.CreatedDate = DateTime.Now;
        }
    }
}
