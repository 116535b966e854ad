// Part of the server stand-in: users, their sessions, edit locks and configs, in memory.
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Security.Cryptography;
using Microsoft.AspNetCore.SignalR;
using Microsoft.IdentityModel.Tokens;
using NopeMode.Shared;
using NopeMode.Shared.Services;

namespace NopeMode.Server;

public class User(string email, string password, string adminCode)
{
    public Guid Id { get; } = Guid.NewGuid();
    public string Email { get; } = email;
    public string Password { get; } = password;
    public string AdminCode { get; } = adminCode;
    public UserConfig Config { get; set; } = new();
    public Guid? EditingDeviceId { get; set; }
    public DateTime EditingUntil { get; set; }
}

public record Session(string Token, User User, string DeviceName, Guid DeviceId);

public class Store(IHubContext<RemotingHub, IRemotingClient> hub)
{
    private readonly SymmetricSecurityKey _signingKey = new(RandomNumberGenerator.GetBytes(32));
    private readonly List<User> _users = [];
    private readonly List<Session> _sessions = [];
    private readonly Dictionary<string, (Session Session, HubCallerContext Context)> _connections = [];

    public bool Register(string email, string password, string adminCode)
    {
        lock (this)
        {
            if (_users.Any(u => u.Email.Equals(email, StringComparison.OrdinalIgnoreCase)))
            {
                return false;
            }

            _users.Add(new User(email, password, adminCode));
            return true;
        }
    }

    public User? FindUser(string email, string password)
    {
        lock (this)
        {
            return _users.FirstOrDefault(u => u.Email.Equals(email, StringComparison.OrdinalIgnoreCase) && u.Password == password);
        }
    }

    public Session? FindSession(string? token)
    {
        lock (this)
        {
            return _sessions.FirstOrDefault(s => s.Token == token);
        }
    }

    public List<Session> SessionsOf(User user)
    {
        lock (this)
        {
            return _sessions.Where(s => s.User == user).ToList();
        }
    }

    /// <summary>A session with a new device id, its token a JWT with the full claim-type URIs.</summary>
    public Session StartSession(User user, string deviceName)
    {
        var deviceId = Guid.NewGuid();
        var jwt = new JwtSecurityToken(
            claims:
            [
                new Claim(ClaimTypes.NameIdentifier, user.Id.ToString()),
                new Claim(ClaimTypes.Name, user.Email),
                new Claim("tguid", deviceId.ToString())
            ],
            signingCredentials: new SigningCredentials(_signingKey, SecurityAlgorithms.HmacSha256));
        var session = new Session(new JwtSecurityTokenHandler().WriteToken(jwt), user, deviceName, deviceId);
        lock (this)
        {
            _sessions.Add(session);
        }

        return session;
    }

    /// <summary>Ends the session: its hub connections are sent KickedOut and closed.</summary>
    public async Task EndSession(Session session)
    {
        List<(string Id, HubCallerContext Context)> connections;
        lock (this)
        {
            _sessions.Remove(session);
            if (session.User.EditingDeviceId == session.DeviceId)
            {
                session.User.EditingDeviceId = null;
            }

            connections = _connections.Where(c => c.Value.Session == session).Select(c => (c.Key, c.Value.Context)).ToList();
        }

        foreach (var (id, context) in connections)
        {
            await hub.Clients.Client(id).KickedOut();
            context.Abort();
        }
    }

    public void Connected(HubCallerContext context, Session session)
    {
        lock (this)
        {
            _connections[context.ConnectionId] = (session, context);
        }
    }

    public void Disconnected(string connectionId)
    {
        lock (this)
        {
            _connections.Remove(connectionId);
        }
    }

    public EditModeEnterResponse TryStartEditing(Session session, string adminCode)
    {
        var user = session.User;
        lock (this)
        {
            if (adminCode != user.AdminCode)
            {
                return new EditModeEnterResponse(EditModeEnterResult.InvalidAdminCode, default);
            }

            if (user.EditingDeviceId is { } holder && holder != session.DeviceId && user.EditingUntil > DateTime.UtcNow)
            {
                return new EditModeEnterResponse(EditModeEnterResult.LockHeldByAnotherDevice, user.EditingUntil);
            }

            user.EditingDeviceId = session.DeviceId;
            user.EditingUntil = DateTime.UtcNow.AddMinutes(5);
            return new EditModeEnterResponse(EditModeEnterResult.Success, user.EditingUntil);
        }
    }

    /// <summary>From the lock's holder only: null discards, a config is saved and pushed to the user's devices.</summary>
    public async Task<bool> StopEditing(Session session, UserConfig? config)
    {
        var user = session.User;
        List<string> connectionIds;
        lock (this)
        {
            if (user.EditingDeviceId != session.DeviceId)
            {
                return false;
            }

            user.EditingDeviceId = null;
            if (config is null)
            {
                return true;
            }

            user.Config = config;
            connectionIds = _connections.Where(c => c.Value.Session.User == user).Select(c => c.Key).ToList();
        }

        await hub.Clients.Clients(connectionIds).ConfigUpdated(config);
        return true;
    }
}
