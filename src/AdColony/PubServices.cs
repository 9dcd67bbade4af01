namespace AdColony
{
  // Declare flags
  [System.Flags]
  public enum PubServicesNotificationType { None = 0, Toast = 1, Modal = 2 }
  /// <summary>
  /// Marked as flags so push styles can be combined with bitwise OR; None (0) allows no push style.
  /// </summary>
  [System.Flags]
  public enum PubServicesPushNotificationType { None = 0, Badge = 1, Sound = 2, Alert = 4 }
  /// <summary>
  /// Not a flags enum: exactly one status holds at a time, and an unset field reads as Unknown (0).
  /// </summary>
  public enum PubServicesStatusType
  {
    // Unknown PubServices status
    Unknown = 0,
    // PubServices is unavailable
    Unavailable = 1,
    // PubServices is connecting to the server
    Connecting = 2,
    // PubServices is up, and available
    Available = 3,
    // PubServices is invisible
    Invisible = 4,
    // PubServices Maintenance mode
    Maintenance = 5,
    // PubServices has been disabled
    Disabled = 6,
    // PubServices is banned
    Banned = 7
  }
}
