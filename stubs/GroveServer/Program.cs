// Stands in for the game's co-op save server and party server: one loopback program answering
// POST /api/coop and POST /api/party with JSON, keeping everything in memory.
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using GroveServer;

var builder = WebApplication.CreateBuilder(args);
// --urls or ASPNETCORE_URLS win; otherwise only the loopback address is bound.
if (string.IsNullOrEmpty(builder.Configuration["urls"])) builder.WebHost.UseUrls("http://127.0.0.1:5080");
var app = builder.Build();
var coop = new CoopServer();
var party = new PartyServer();
// The client reads the body whatever the status, so every answer is 200 with ok set in the JSON.
app.MapPost("/api/coop", async (HttpRequest request) => Results.Content(coop.Handle(await ReadBody(request)), "application/json; charset=utf-8"));
app.MapPost("/api/party", async (HttpRequest request) => Results.Content(party.Handle(await ReadBody(request)), "application/json; charset=utf-8"));
app.Run();

static async Task<string> ReadBody(HttpRequest request)
{
    using var reader = new StreamReader(request.Body);
    return await reader.ReadToEndAsync();
}

namespace GroveServer
{
    /// <summary>
    /// JSON as the client writes it: public fields, names exactly as written, nulls left out.
    /// </summary>
    public static class Wire
    {
        public static readonly JsonSerializerOptions Options = new JsonSerializerOptions
        {
            IncludeFields = true,
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
            // Writes \" rather than \u0022, keeping a save snapshot well under the client's reply size limit.
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
        };

        /// <summary>
        /// Null when the body is empty or not JSON of that shape.
        /// </summary>
        public static T Read<T>(string body) where T : class
        {
            try
            {
                return JsonSerializer.Deserialize<T>(body, Options);
            }
            catch (JsonException)
            {
                return null;
            }
        }

        public static string Write<T>(T value)
        {
            return JsonSerializer.Serialize(value, Options);
        }
    }
}
