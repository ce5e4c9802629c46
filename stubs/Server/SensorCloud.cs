// Stand-in server: the vendor's cloud in memory. Made devices, their alerts, the advice and the
// terms come from data.json; users are made by sign-up.
using System.Text;
using System.Text.Json;

namespace SmartSensor.Server;

public class SensorCloud
{
    private readonly object gate = new();
    private readonly Dictionary<string, string> passwords = new(StringComparer.OrdinalIgnoreCase);

    public List<Device> Devices { get; set; } = new();
    public List<Alert> Alerts { get; set; } = new();
    public Dictionary<string, DosAndDonts> DosAndDonts { get; set; } = new();
    public List<string> Terms { get; set; } = new();

    public static SensorCloud Load(string path)
    {
        return JsonSerializer.Deserialize<SensorCloud>(File.ReadAllText(path))!;
    }

    /// <summary>
    /// The user a Basic header names, read as Base64 of "password:username"; null when the
    /// header is missing or the user or password is wrong.
    /// </summary>
    public string? Authenticate(string? authorization)
    {
        if (authorization == null || !authorization.StartsWith("Basic "))
        {
            return null;
        }
        string pair;
        try
        {
            pair = Encoding.UTF8.GetString(Convert.FromBase64String(authorization.Substring(6).Trim()));
        }
        catch (FormatException)
        {
            return null;
        }
        int colon = pair.LastIndexOf(':');
        if (colon < 0)
        {
            return null;
        }
        string user = pair.Substring(colon + 1);
        lock (gate)
        {
            return passwords.TryGetValue(user, out string? password) && password == pair.Substring(0, colon) ? user : null;
        }
    }

    public List<string> Register(ApiRequest request)
    {
        List<string> errors = new();
        if (string.IsNullOrWhiteSpace(request.Email))
        {
            errors.Add("The Email field is required.");
        }
        if (request.Password == null || request.Password.Length < 6 || request.Password.Length > 20)
        {
            errors.Add("The Password must be at least 6 and at most 20 characters long.");
        }
        else if (request.Password != request.ConfirmPassword)
        {
            errors.Add("The password and confirmation password do not match.");
        }
        lock (gate)
        {
            if (!string.IsNullOrWhiteSpace(request.Email) && passwords.ContainsKey(request.Email))
            {
                errors.Add($"Name {request.Email} is already taken.");
            }
            if (errors.Count == 0)
            {
                passwords[request.Email!] = request.Password!;
            }
        }
        return errors;
    }

    public List<string> ForgotPassword(ApiRequest request)
    {
        if (string.IsNullOrWhiteSpace(request.Email))
        {
            return new() { "The Email field is required." };
        }
        lock (gate)
        {
            return passwords.ContainsKey(request.Email) ? new() : new() { $"No user is registered with {request.Email}." };
        }
    }

    public List<object> LatestValues(string user)
    {
        lock (gate)
        {
            return Devices.Where(d => d.Owner == user).Select(d => (object)new
            {
                d.EqpId, d.DeviceName, d.Value, d.DeviceStatus, d.MappingDateTime, d.Input1, d.Input2, d.Input3, d.Input4
            }).ToList();
        }
    }

    /// <summary>
    /// Maps a free device that has been online to the user. A device that has just taken the
    /// Wi-Fi setup is given as cameOnline, and counts as online from then on.
    /// </summary>
    public string MapDevice(string user, string? eqpId, bool cameOnline)
    {
        lock (gate)
        {
            Device? device = Devices.FirstOrDefault(d => d.EqpId == eqpId);
            if (device == null)
            {
                return "Failure";
            }
            if (cameOnline && !device.Online)
            {
                device.Online = true;
                device.DeviceStatus = "Online";
            }
            if (device.Owner == user)
            {
                return "AlreadyMapped";
            }
            if (device.Owner != null)
            {
                return "MapError";
            }
            if (!device.Online)
            {
                return "NotRegistered";
            }
            device.Owner = user;
            device.MappingDateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
            return "MapSuccess";
        }
    }

    /// <summary>
    /// Changes one of the user's devices: "Success", or "NotFound" when it is not the user's.
    /// </summary>
    public string ChangeDevice(string user, string? eqpId, Action<Device> change)
    {
        lock (gate)
        {
            Device? device = Devices.FirstOrDefault(d => d.EqpId == eqpId && d.Owner == user);
            if (device == null)
            {
                return "NotFound";
            }
            change(device);
            return "Success";
        }
    }

    public List<object> AlertsFor(string user, string? eqpId)
    {
        lock (gate)
        {
            return Alerts.Select(a => (Alert: a, Device: Devices.FirstOrDefault(d => d.EqpId == a.DeviceNumber)))
                .Where(x => x.Device?.Owner == user && (eqpId == null || x.Device.EqpId == eqpId))
                .OrderByDescending(x => x.Alert.CurrentTimeStamp)
                .Select(x => (object)new
                {
                    x.Alert.DeviceNumber, x.Device.DeviceName, x.Alert.AlarmValue, x.Device.MappingDateTime, x.Alert.CurrentTimeStamp
                }).ToList();
        }
    }
}
