/// <summary>
/// Notification permission states, from not determined at zero to authorized at two.
/// </summary>
public enum OSNotificationPermission
{
    NotDetermined = 0,
    Denied = 1,
    Authorized = 2
}
