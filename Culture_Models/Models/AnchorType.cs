namespace Culture_Models.Models;

/// <summary>
/// How an anchor is placed. The anchor list filter offers AzureSpatial, GPSOnly and EasyAR; the
/// edit page shows the offset editors for Gps anchors; Scene anchors show their spatial anchors'
/// names.
/// </summary>
public enum AnchorType
{
    AzureSpatial,
    GPSOnly,
    EasyAR,
    Scene,
    Gps
}
