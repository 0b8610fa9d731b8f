namespace Lordatec.Framework;

/// <summary>
/// MIME type strings used to tag content.
/// </summary>
public static class MimeType
{
    public const string Dicom = "application/dicom";
    public const string Png = "image/png";
    public const string Jpeg = "image/jpeg";
    public const string Bmp = "image/bmp";
    public const string Tiff = "image/tiff";
    public const string Raw = "image/raw";
    public const string Svg = "image/svg+xml";

    public const string Ply = "application/ply";

    /// <summary>Mime type for STL surface mesh files.</summary>
    public const string Stl = "application/stl";

    /// <summary>Mime type for Lordatec point cloud files (ASCII xyzr).</summary>
    public const string Xyz = "application/lordatec-xyz";

    /// <summary>Mime type for Lordatec gray scale images (ASCII).</summary>
    public const string LordatecImage = "application/lordatec-image";

    /// <summary>
    /// This constant holds the "video/jpm" string even though its name is Jpeg2000.
    /// </summary>
    public const string Jpeg2000 = "video/jpm";

    public const string Json = "application/json";

    /// <summary>
    ///     General mime type for raw binary container such as images, structured binary data etc.
    ///     as well as arbitrary binary files.
    /// </summary>
    public const string OctetStream = "application/octet-stream";

    /// <summary>
    /// Format template: fill {0} with the boundary string through string.Format before use.
    /// </summary>
    public const string MixedReplace = "multipart/x-mixed-replace;boundary={0}";

    public const string Csv = "text/csv";

    public const string Zip = "application/zip";
}
