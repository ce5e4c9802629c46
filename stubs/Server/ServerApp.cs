// Stand-in server: the vendor's REST API over SensorCloud. Create builds it; the program runs
// it, and tests start it in-process.
namespace SmartSensor.Server;

public static class ServerApp
{
    public static WebApplication Create(string[] args)
    {
        WebApplicationBuilder builder = WebApplication.CreateBuilder(args);
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        builder.Services.ConfigureHttpJsonOptions(options => options.SerializerOptions.PropertyNamingPolicy = null);
        builder.Services.AddSingleton(SensorCloud.Load(Path.Combine(AppContext.BaseDirectory, "data.json")));
        WebApplication app = builder.Build();
        SensorCloud cloud = app.Services.GetRequiredService<SensorCloud>();

        // Runs the call as the user the Basic header names, or answers 401.
        Func<HttpRequest, Func<string, IResult>, IResult> withLogin = (request, call) =>
        {
            string? user = cloud.Authenticate(request.Headers.Authorization);
            return user == null ? Results.Unauthorized() : call(user);
        };

        app.MapPost("api/Account/Login", (HttpRequest r) => withLogin(r, user => Results.Ok()));
        app.MapPost("api/Account/Logout", (HttpRequest r) => withLogin(r, user => Results.Ok()));
        app.MapPost("api/Account/Register", (ApiRequest body) => Refusal(cloud.Register(body)));
        app.MapPost("api/Account/ForgotPassword", (ApiRequest body) => Refusal(cloud.ForgotPassword(body)));
        app.MapGet("api/Account/TermsAndConditions", () => cloud.Terms.Select(t => new { ValueText = t }));

        app.MapGet("api/Sensor/GetLatestValue", (HttpRequest r) => withLogin(r, user => Results.Ok(cloud.LatestValues(user))));
        app.MapPost("api/Sensor/CheckDeviceForConfig", (HttpRequest r, ApiRequest body) =>
            withLogin(r, user => Results.Text(cloud.MapDevice(user, body.EqpId, false))));
        app.MapPost("api/Sensor/AddDeviceToUser", (HttpRequest r, ApiRequest body) =>
            withLogin(r, user => Results.Text(cloud.MapDevice(user, body.EqpId, true))));
        app.MapPost("api/Sensor/RemoveDeviceFromUser", (HttpRequest r, ApiRequest body) =>
            withLogin(r, user => Results.Text(cloud.ChangeDevice(user, body.EqpId, d =>
            {
                d.Owner = d.DeviceName = d.MappingDateTime = d.Input1 = d.Input2 = d.Input3 = d.Input4 = null;
            }))));
        app.MapPost("api/Sensor/UpdateDeviceNameForUser", (HttpRequest r, ApiRequest body) =>
            withLogin(r, user => Results.Text(cloud.ChangeDevice(user, body.EqpId, d => d.DeviceName = body.DeviceName))));
        app.MapPost("api/Sensor/UpdateDeviceInputsNameForUser", (HttpRequest r, ApiRequest body) =>
            withLogin(r, user => Results.Text(cloud.ChangeDevice(user, body.EqpId, d =>
            {
                d.Input1 = body.Input1;
                d.Input2 = body.Input2;
                d.Input3 = body.Input3;
                d.Input4 = body.Input4;
            }))));
        app.MapGet("api/Sensor/GetDosAndDontsList", (HttpRequest r, string? gasOrFireType) =>
            withLogin(r, user => gasOrFireType != null && cloud.DosAndDonts.TryGetValue(gasOrFireType, out DosAndDonts? advice) ? Results.Ok(advice) : Results.NotFound()));

        app.MapGet("api/Alert/GetAllAlertsForUser", (HttpRequest r) => withLogin(r, user => Results.Ok(cloud.AlertsFor(user, null))));
        app.MapGet("api/Alert/GetAlertsForUserDevice", (HttpRequest r, string? eqpId) => withLogin(r, user => Results.Ok(cloud.AlertsFor(user, eqpId ?? ""))));
        return app;
    }

    /// <summary>
    /// 200 when there are no errors, else 400 with the errors as model state.
    /// </summary>
    private static IResult Refusal(List<string> errors)
    {
        if (errors.Count == 0)
        {
            return Results.Ok();
        }
        return Results.BadRequest(new { Message = "The request is invalid.", ModelState = new Dictionary<string, List<string>> { [""] = errors } });
    }
}
