/*
 * Holds a postal address as plain data: every part is an optional string, so any of them may be
 * null.
 */
namespace Culture_Models.Models;

/// <summary>
/// A postal address.
/// </summary>
public class Address
{
    public string? AddressLine1 { get; set; }

    public string? AddressLine2 { get; set; }

    public string? City { get; set; }

    public string? ProvinceState { get; set; }

    public string? PostalZipCode { get; set; }

    public string? Country { get; set; }
}
