using System;

namespace NopeMode.Shared.Services;
public class LoginRequest
{
    private string _email = string.Empty;
    /// <summary>
    /// These setters only write the backing fields; no getters are exposed.
    /// </summary>
    public string Email { set => _email = value; }
    private string _password = string.Empty;
    public string Password { set => _password = value; }
    private string _deviceName = string.Empty;
    public string DeviceName { set => _deviceName = value; }
    private bool _logoutOtherDevices;
    /// <summary>
    /// When true, the login asks that the user's other sessions be ended.
    /// </summary>
    public bool LogoutOtherDevices { set => _logoutOtherDevices = value; }
}

public class RegisterRequest
{
    private string _email = string.Empty;
    public string Email { set => _email = value; }
    private string _password = string.Empty;
    public string Password { set => _password = value; }
    private string _adminCode = string.Empty;
    public string AdminCode { set => _adminCode = value; }
}

public class LoginResponse
{
    public string Token {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        get => throw new NotSupportedException("Linked away");
    }
}
