namespace Newtonsoft.Json.Converters
{
  /// <summary>
  /// Specifies how dates are formatted when writing JSON text.
  /// </summary>
  public enum JsonDateTimeSerializationMode
  {
    /// <summary>
    /// Dates are written in the ISO 8601 format, e.g. "2012-03-21T05:40Z".
    /// </summary>
    Local,
    /// <summary>
    /// Dates are written in the ISO 8601 format with the time zone flag set to UTC, e.g. "2012-03-21T05:40Z".
    /// </summary>
    Utc,
    /// <summary>
    /// Dates are written in the ISO 8601 format without the time zone flag set, e.g. "2012-03-21T05:40".
    /// </summary>
    Unspecified,
    /// <summary>
    /// Dates are written in the ISO 8601 format with the time zone flag set appropriate for its <see cref="T:System.DateTimeKind"/>, e.g. "2012-03-21T05:40Z"
    /// </summary>
    RoundtripKind,
  }
}
