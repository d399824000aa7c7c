/*
 * A position given as latitude and longitude in double precision; both start at zero.
 */
namespace Culture_Models.Models;

public class GPSData
{
    public double Latitude { get; set; }

    public double Longitude { get; set; }
}
