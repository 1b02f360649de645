namespace valdetor.Studio.Shared.Pages.HexDemo
{
    /// <summary>
    /// One chair or bed of the hex demo's sample data: the zone it stands in (one grid per zone),
    /// its status (its cell colour) and the stage of its patient.
    /// </summary>
    public class BedData
    {
        public string Zone { get; set; }

        public string Status { get; set; }

        public string Stage { get; set; }
    }
}
