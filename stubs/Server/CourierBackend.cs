// Stand-in for the delivery platform's backend: its HTTP API (sign-in, courier, push, dispatch) over the in-memory store.
using Garvora.Delivery.Models;

namespace Server;

public static class CourierBackend
{
    sealed record SignInRequest(string? Email, string? Password);

    sealed record PushInstallation(string App, string Name, string Version, string Platform, string? Channel, string Domain, string OwnerId, string Subject);

    /// <summary>The app with its routes and the seed loaded (default: seed.json next to the assembly);
    /// bound by <c>--urls</c>, else http://127.0.0.1:5080.</summary>
    public static WebApplication Build(string[] args, string? seedPath = null)
    {
        var builder = WebApplication.CreateBuilder(args);
        if (string.IsNullOrEmpty(builder.Configuration["urls"]))
            builder.WebHost.UseUrls("http://127.0.0.1:5080");
        var app = builder.Build();
        var store = DeliveryStore.Load(seedPath ?? Path.Combine(AppContext.BaseDirectory, "seed.json"));
        var installations = new Dictionary<string, PushInstallation>();

        app.Use(async (http, next) =>
        {
            if (http.Request.Path.StartsWithSegments("/courier") || http.Request.Path.StartsWithSegments("/push"))
            {
                if (store.CourierOf(http.Request.Headers.Authorization.ToString()) is not { } courier)
                {
                    http.Response.StatusCode = StatusCodes.Status401Unauthorized;
                    await http.Response.WriteAsJsonAsync(new ApiError("no_session"));
                    return;
                }
                http.Items["courier"] = courier;
            }
            await next(http);
        });

        IResult Mine(HttpContext http, Func<string, object?> action) => store.Run(() => action((string)http.Items["courier"]!));

        app.MapPost("/auth/sign-in", (SignInRequest r) => store.Run(() => store.SignIn(r.Email, r.Password)));

        var courier = app.MapGroup("/courier");
        courier.MapGet("/feed", (HttpContext h) => Mine(h, store.Feed));
        courier.MapGet("/orders/{id}", (string id, HttpContext h) => Mine(h, me => store.Order(id, me)));
        courier.MapPost("/orders/{id}/take", (string id, HttpContext h) => Mine(h, me => store.Take(id, me)));
        courier.MapPost("/orders/{id}/picked-up", (string id, HttpContext h) => Mine(h, me => store.PickedUp(id, me)));
        courier.MapPost("/orders/{id}/deliver", (string id, DeliveryProof proof, HttpContext h) => Mine(h, me => store.Deliver(id, me, proof)));
        courier.MapPost("/orders/{id}/release", (string id, HttpContext h) => Mine(h, me => store.Release(id, me)));
        courier.MapPost("/orders/{id}/unavailable", (string id, LifecycleReport r, HttpContext h) => Mine(h, me => store.Unavailable(id, me, r)));
        courier.MapPost("/orders/{id}/return-to-venue", (string id, LifecycleReport r, HttpContext h) => Mine(h, me => store.ReturnToVenue(id, me, r)));
        courier.MapPut("/shift", (ShiftRequest r, HttpContext h) => Mine(h, me => store.Shift(me, r.Online)));
        courier.MapPut("/sos", (HttpContext h) => Mine(h, me => store.Sos(me, true)));
        courier.MapDelete("/sos", (HttpContext h) => Mine(h, me => store.Sos(me, false)));
        courier.MapPost("/location", (LocationReport r, HttpContext h) => Mine(h, me => store.Location(me, r)));
        courier.MapPost("/route", (RouteRequest r) => store.Run(() => DeliveryStore.Route(r)));

        var push = app.MapGroup("/push");
        push.MapPut("/installations/{installationId}", (string installationId, PushInstallation body) =>
            store.Run(() => { installations[installationId] = body; return null; }));
        push.MapDelete("/installations/{installationId}", (string installationId) =>
            store.Run(() => { installations.Remove(installationId); return null; }));
        push.MapGet("/inbox", (int? max, HttpContext h) => Mine(h, me => store.Inbox(me, max ?? 20)));

        var dispatch = app.MapGroup("/dispatch/orders");
        dispatch.MapPost("/{id}/ready", (string id) => store.Run(() => store.MakeReady(id)));
        dispatch.MapPost("/{id}/cancel", (string id) => store.Run(() => store.Cancel(id)));
        dispatch.MapPost("/{id}/returned", (string id) => store.Run(() => store.TakeBack(id)));
        return app;
    }
}
