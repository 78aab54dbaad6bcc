// Stand-in for the game's event server (the App Service custom API "api/ProdEvent"): it holds one
// event in memory, set from the command line, and listens on 127.0.0.1.
//   PUT   api/ProdEvent  (no body or an EventDataPacket)    -> [EventDataPacket]
//   PATCH api/ProdEvent  (EventContributionPacket)          -> [EventDataPacket], the contribution
//                                                              added to the accumulated value
//   GET   any path                                          -> 200, an empty page
// Every answer carries a Date header (Kestrel sets it), so the server also serves as the
// network-time page.
// Usage: EventServer <port> <eventId> <eventName> <Coins|Distance|ObstaclesDestroyed|Score> <target> [accumulated]
using System;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

public enum EventType
{
    Coins,
    Distance,
    ObstaclesDestroyed,
    Score,
}

/// <summary>
/// The event as the game's EventDataPacket carries it.
/// </summary>
public class EventDataPacket
{
    public int EventId { get; set; }
    public string EventName { get; set; }
    public EventType Type { get; set; }
    public int ValueTarget { get; set; }
    public int ValueAccumulated { get; set; }
}

/// <summary>
/// A contribution as the game's EventContributionPacket carries it.
/// </summary>
public class EventContributionPacket
{
    public int EventId { get; set; }
    public string ContributorKey { get; set; }
    public int ContributionValue { get; set; }
}

public static class Program
{
    private const string EventApiPath = "/api/ProdEvent";

    private static readonly JsonSerializerOptions mJsonOptions = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };

    private static readonly object mLock = new object();
    private static EventDataPacket mEvent;

    public static int Main(string[] iArgs)
    {
        if (iArgs.Length < 5)
        {
            Console.Error.WriteLine("Usage: EventServer <port> <eventId> <eventName> <Coins|Distance|ObstaclesDestroyed|Score> <target> [accumulated]");
            return 2;
        }

        mEvent = new EventDataPacket
        {
            EventId = int.Parse(iArgs[1]),
            EventName = iArgs[2],
            Type = Enum.Parse<EventType>(iArgs[3], true),
            ValueTarget = int.Parse(iArgs[4]),
            ValueAccumulated = iArgs.Length > 5 ? int.Parse(iArgs[5]) : 0
        };

        WebApplicationBuilder tBuilder = WebApplication.CreateSlimBuilder();
        tBuilder.WebHost.UseUrls("http://127.0.0.1:" + int.Parse(iArgs[0]));
        tBuilder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
        WebApplication tApp = tBuilder.Build();

        tApp.MapMethods(EventApiPath, new[] { "PUT" }, () => Answer());
        tApp.MapMethods(EventApiPath, new[] { "PATCH" }, async (HttpRequest iRequest) =>
        {
            EventContributionPacket tContribution = await JsonSerializer.DeserializeAsync<EventContributionPacket>(iRequest.Body, mJsonOptions);
            lock (mLock)
            {
                if (tContribution.EventId == mEvent.EventId)
                {
                    mEvent.ValueAccumulated += tContribution.ContributionValue;
                }
            }
            return Answer();
        });
        tApp.MapGet("/{**tPath}", () => Results.Ok());

        tApp.Run();
        return 0;
    }

    /// <summary>
    /// The event as a JSON array of one EventDataPacket.
    /// </summary>
    private static IResult Answer()
    {
        lock (mLock)
        {
            return Results.Text(JsonSerializer.Serialize(new[] { mEvent }), "application/json");
        }
    }
}
