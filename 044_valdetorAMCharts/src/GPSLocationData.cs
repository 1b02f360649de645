/// <summary>
/// Mutable record holding one location's coordinates, its country, state and city names, a name and
/// an optional value.
/// </summary>
public record GPSLocationData
{
    public double Latitude { get; set; }

    public double Longitude { get; set; }

    public string Country { get; set; }

    public string State { get; set; }

    public string City { get; set; }

    public double? Value { get; set; }

    public string Name { get; set; }
}
