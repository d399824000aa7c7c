// Stands in for the map provider's search and route services that the map glue (src/wwwroot/js/Maps.js) calls:
// place search and the nearest place to a point, over the small places file shipped beside this project
// (places.csv), and a walking route made of straight segments between the given points.
using System.Globalization;

namespace SolbeVan.Stubs;

public static class MapServices
{
    /// <summary>
    /// A place is "at" a clicked point when it lies within this many metres of it.
    /// </summary>
    private const double NearbyMetres = 100;

    private record Place(string Name, string Address, double Latitude, double Longitude);

    public static void MapMapServices(this IEndpointRouteBuilder app, string placesFile)
    {
        // Each line: name,address,lat,lon (the address may hold commas). Lines starting with # and the header line
        // are skipped.
        var places = File.ReadAllLines(placesFile)
            .Where(line => !string.IsNullOrWhiteSpace(line) && !line.StartsWith('#'))
            .Skip(1)
            .Select(line => line.Split(','))
            .Select(parts => new Place(
                parts[0].Trim(),
                string.Join(",", parts[1..^2]).Trim(),
                double.Parse(parts[^2], CultureInfo.InvariantCulture),
                double.Parse(parts[^1], CultureInfo.InvariantCulture)))
            .ToList();

        // The places whose name or address holds every word of the query (case-insensitive), at most max of them.
        app.MapGet("maps/search", (string? query, int? max) =>
        {
            var words = (query ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                return Results.Ok(Array.Empty<object>());
            }

            return Results.Ok(places
                .Where(p => words.All(w => (p.Name + " " + p.Address).Contains(w, StringComparison.OrdinalIgnoreCase)))
                .Take(max ?? 10)
                .Select(ToItemLocation));
        });

        // The place nearest to the point if one lies within NearbyMetres; otherwise the point itself, its
        // coordinates as the address.
        app.MapGet("maps/reverse", (double lat, double lon) =>
        {
            var nearest = places.MinBy(p => Metres(lat, lon, p.Latitude, p.Longitude));
            if (nearest != null && Metres(lat, lon, nearest.Latitude, nearest.Longitude) <= NearbyMetres)
            {
                return Results.Ok(ToItemLocation(nearest));
            }

            return Results.Ok(new
            {
                locationDisplayName = (string?)null,
                address = string.Create(CultureInfo.InvariantCulture, $"{lat:0.00000}, {lon:0.00000}"),
                gpsData = new { latitude = lat, longitude = lon }
            });
        });

        // Body: the stops [{"latitude": .., "longitude": ..}, ...] in visiting order. Answers the route's line as
        // [[lat, lon], ...]: straight from each stop to the next.
        app.MapPost("maps/route", (List<Stop> stops) =>
            Results.Ok(stops.Select(s => new[] { s.Latitude, s.Longitude })));
    }

    private record Stop(double Latitude, double Longitude);

    /// <summary>
    /// The client's ItemLocation in its JSON form.
    /// </summary>
    private static object ToItemLocation(Place place) => new
    {
        locationDisplayName = place.Name,
        address = place.Address,
        gpsData = new { latitude = place.Latitude, longitude = place.Longitude }
    };

    /// <summary>
    /// Great-circle distance in metres (haversine).
    /// </summary>
    private static double Metres(double lat1, double lon1, double lat2, double lon2)
    {
        const double earthRadius = 6371000;
        double Rad(double degrees) => degrees * Math.PI / 180;
        var dLat = Rad(lat2 - lat1);
        var dLon = Rad(lon2 - lon1);
        var a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2)
                + Math.Cos(Rad(lat1)) * Math.Cos(Rad(lat2)) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
        return 2 * earthRadius * Math.Asin(Math.Sqrt(a));
    }
}
