/*
 * Request and response shapes for login and registration. Login carries credentials, a device name
 * and a logout-other-devices choice, registration adds an admin code, and login returns a token.
 */
using System;

namespace NopeMode.Shared.Services;
public class LoginRequest
{
    private string _email = string.Empty;
    /// <summary>
    /// Each property reads and writes its backing field, so the request serializes whole.
    /// </summary>
    public string Email { get => _email; set => _email = value; }
    private string _password = string.Empty;
    public string Password { get => _password; set => _password = value; }
    private string _deviceName = string.Empty;
    public string DeviceName { get => _deviceName; set => _deviceName = value; }
    /// <summary>
    /// Defaults to false when the caller does not set it.
    /// </summary>
    private bool _logoutOtherDevices;
    public bool LogoutOtherDevices { get => _logoutOtherDevices; set => _logoutOtherDevices = value; }
}

public class RegisterRequest
{
    private string _email = string.Empty;
    public string Email { get => _email; set => _email = value; }
    private string _password = string.Empty;
    public string Password { get => _password; set => _password = value; }
    /// <summary>
    /// Like the other strings, starts as empty rather than null when not set.
    /// </summary>
    private string _adminCode = string.Empty;
    public string AdminCode { get => _adminCode; set => _adminCode = value; }
}

public class LoginResponse
{
    /// <summary>
    /// Starts empty, so an unfilled response carries an empty string, not null.
    /// </summary>
    public string Token { get; set; } = string.Empty;
}
