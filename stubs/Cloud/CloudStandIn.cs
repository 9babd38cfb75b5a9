// Stands in for the Prirarel cloud: serves config.json (every region's base addresses point here), the sign-in,
// and the Teams, Athletes, Permissions, Nordbord and Groinbar routes the programs call, keeping what is posted in memory.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Routing;
using GroinBarTestTypes = Prirarel.Groinbar.Core.DTO.Defaults.TestTypes;

namespace Prirarel.Cloud.StandIn
{
    public static class CloudStandIn
    {
        public const int DefaultPort = 5080;

        private const string Services = "{service:regex(^(teams|athletes|permissions|nordbord|groinbar)$)}";
        private const string Devices = "{device:regex(^(nordbord|groinbar)$)}";
        private static readonly string[] RegionCodes = { "AUSTRALIAEAST", "EUROPEWEST", "UNITEDSTATESEAST" };

        /// <summary>The stand-in listening on http://127.0.0.1:{port}, its data loaded from the seed file.</summary>
        public static WebApplication Create(int port, string seedPath = null)
        {
            var address = $"http://127.0.0.1:{port}";
            var builder = WebApplication.CreateBuilder();
            builder.WebHost.UseUrls(address);
            var app = builder.Build();
            var signIn = new SignIn(address);
            var store = Seed(seedPath ?? Path.Combine(AppContext.BaseDirectory, "seed.json"));

            signIn.Map(app);
            app.MapGet("/", () => "Prirarel cloud stand-in");
            app.MapGet("/config.json", () => new JsonObject
            {
                ["Version"] = 1,
                ["Regions"] = new JsonArray(RegionCodes.Select(code => (JsonNode)new JsonObject
                {
                    ["Code"] = code,
                    ["Name"] = code,
                    ["TeamsApiBaseAddress"] = address + "/teams",
                    ["PermissionsApiBaseAddress"] = address + "/permissions",
                    ["CloudApiBaseAddress"] = address + "/permissions",
                    ["AthletesApiBaseAddress"] = address + "/athletes",
                    ["NordbordApiBaseAddress"] = address + "/nordbord",
                    ["GroinbarApiBaseAddress"] = address + "/groinbar"
                }).ToArray())
            });

            // CloudApiService asks for the feature toggles without a token.
            app.MapGet("/permissions/v2019q2/feature-toggles/get-global", () => store.Get("/permissions/v2019q2/feature-toggles/get-global") ?? new JsonArray());

            var api = app.MapGroup(string.Empty).AddEndpointFilter(async (context, next) =>
            {
                var claims = signIn.ReadAccessToken(context.HttpContext.Request);
                if (claims == null)
                {
                    return Results.Unauthorized();
                }

                context.HttpContext.Items["sub"] = (string)claims["sub"];
                return await next(context);
            });

            api.MapGet("/teams/v2019q2/teams", () => store.Children("/teams/v2019q2/team"));
            api.MapGet("/athletes/v2019q2/team/{team}/athletes", (string team) => store.Children($"/athletes/v2019q2/team/{team}/athlete"));
            api.MapGet("/athletes/v2019q2/team/{team}/athletes/detailed", (string team) => store.Children($"/athletes/v2019q2/team/{team}/athlete"));
            api.MapGet("/athletes/v2019q2/team/{team}/groups", (string team) => store.Children($"/athletes/v2019q2/team/{team}/group"));
            api.MapGet("/athletes/v2019q2/team/{team}/group/{group}/athletes", (string team, string group) =>
                store.Children($"/athletes/v2019q2/team/{team}/athlete")
                    .Where(a => a["AthleteGroups"] is JsonArray groups && groups.Any(g => Same(g, group))));

            // Every signed-in user has all rights on every team the stand-in holds.
            api.MapGet("/permissions/v2021q3/team/{team}/permissions", (string team, HttpContext context) =>
            {
                if (store.Get($"/teams/v2019q2/team/{team}") == null)
                {
                    return Results.NotFound();
                }

                const int All = 1 | 2 | 4; // Read | Write | Delete
                return Results.Json(new JsonObject
                {
                    ["UserId"] = (string)context.Items["sub"], ["TeamId"] = team, ["UserAccessType"] = All, ["TestAccessType"] = All,
                    ["TrainingProgramAccessType"] = All, ["CategoryGroupManagementAccessType"] = All, ["UserManagementAccessType"] = All,
                    ["TeleHabPractitionerAccessType"] = All, ["IntegrationsAccessType"] = All, ["TeamAccessLevel"] = 2, ["GroupIds"] = new JsonArray()
                });
            });

            // Collections: a document posted to the collection is kept under its Id.
            api.MapPost("/" + Devices + "/v2019q2/team/{team}/testtype", (HttpRequest request, [FromBody] JsonNode testType) => AddTestType(store, request.Path, testType));
            api.MapPost("/groinbar/{version}/team/{team}/program", (string version, HttpRequest request, [FromBody] JsonNode program) =>
                version == "v2020q3" ? Results.Json(AddProgramInstance(store, request.Path, program)) : Add(store, request.Path, program, "Id"));
            api.MapPost("/groinbar/{version}/team/{team}/athlete/{athlete}/session", (HttpRequest request, [FromBody] JsonNode session) => Add(store, request.Path, session, "Id"));
            api.MapPost("/groinbar/{version}/team/{team}/athlete/{athlete}/session/{session}/forcetrace", (HttpRequest request, [FromBody] JsonNode trace) =>
                Add(store, request.Path, trace, "RepetitionId"));
            api.MapPost("/" + Devices + "/v2019q2/team/{team}/testtype/{id}", (HttpRequest request) => Results.Ok(store.Remove(request.Path))); // the programs delete a test type so
            api.MapPost("/groinbar/v2019q2/team/{team}/athlete/{athlete}/testtype/{testType}/baseline", (string team, string athlete, string testType, [FromBody] JsonNode baseline) =>
            {
                store.Post($"/groinbar/v2019q2/team/{team}/athlete/{athlete}/testtype/{testType}/position/{baseline?["TestPositionId"]}/baseline", baseline);
                return Results.Ok();
            });

            api.MapGet("/" + Devices + "/v2019q2/team/{team}/testtype", (string device, string team) =>
                store.Children($"/{device}/v2019q2/team/{team}/testtype").Select(testType =>
                {
                    if (device == "groinbar")
                    {
                        var positions = store.Children($"/groinbar/v2019q2/team/{team}/testtype/{testType["Id"]}/position");
                        testType["Positions"] = positions.Count == 0 ? null : new JsonArray(positions.ToArray());
                    }

                    return testType;
                }));
            api.MapGet("/groinbar/v2019q2/team/{team}/testtype/{testType}/position", (HttpRequest request) => store.Children(request.Path));
            api.MapGet("/groinbar/v2019q2/team/{team}/athlete/{athlete}/testtype/{testType}/baseline", (HttpRequest request) =>
                store.Children(request.Path.Value.Substring(0, request.Path.Value.Length - "/baseline".Length) + "/position", "baseline"));
            api.MapGet("/nordbord/v2019q2/team/{team}/athlete/{athlete}/testtype/{testType}/history/{limit:int}", (string team, string athlete, string testType, int limit) =>
                History(store, "nordbord", team, athlete, s => Same(s["TestTypeId"], testType), limit));
            api.MapGet("/groinbar/v2019q2/team/{team}/athlete/{athlete}/testtype/{testType}/position/{position}/history/{limit:int}", (string team, string athlete, string testType, string position, int limit) =>
                History(store, "groinbar", team, athlete, s => Same(s["TestTypeId"], testType) && Same(s["TestPositionId"], position), limit));
            api.MapGet("/groinbar/{version}/team/{team}/program", (HttpRequest request) => store.Children(request.Path));
            api.MapGet("/groinbar/v2020q2/exerciseconfigs/version", () => store.Get("/groinbar/v2020q2/exerciseconfigs")?["Version"] ?? 0);

            // Any other route: the document at that path.
            api.MapGet("/" + Services + "/{**path}", (HttpRequest request) => store.Get(request.Path) is JsonNode document ? Results.Json(document) : Results.NotFound());
            api.MapPost("/" + Services + "/{**path}", (HttpRequest request, [FromBody] JsonNode document) =>
            {
                store.Post(request.Path, document);
                return Results.Ok();
            });
            api.MapDelete("/" + Services + "/{**path}", (HttpRequest request) => store.Remove(request.Path) ? Results.NoContent() : Results.NotFound());
            return app;
        }

        /// <summary>
        /// The seed file's documents by path; each team it holds starts with the default test types
        /// (NordBord's from the seed file, ForceFrame's from the Groinbar DTO library).
        /// </summary>
        private static DocumentStore Seed(string seedPath)
        {
            var seed = JsonNode.Parse(File.ReadAllText(seedPath), null, new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip });
            var store = new DocumentStore();
            foreach (var document in seed["Documents"].AsObject())
            {
                store.Post(document.Key, document.Value);
            }

            var groinBarTestTypes = JsonSerializer.SerializeToNode(GroinBarTestTypes.AllTestTypes).AsArray();
            foreach (var team in store.Children("/teams/v2019q2/team"))
            {
                foreach (var testType in seed["NordBordDefaultTestTypes"].AsArray())
                {
                    AddTestType(store, $"/nordbord/v2019q2/team/{team["Id"]}/testtype", testType);
                }

                foreach (var testType in groinBarTestTypes)
                {
                    AddTestType(store, $"/groinbar/v2019q2/team/{team["Id"]}/testtype", testType);
                }
            }

            return store;
        }

        private static IResult Add(DocumentStore store, string collection, JsonNode document, string idName)
        {
            store.Post($"{collection}/{document?[idName]}", document);
            return Results.Ok();
        }

        /// <summary>A ForceFrame test type's positions are kept as documents of their own, so that they can be added and deleted.</summary>
        private static IResult AddTestType(DocumentStore store, string collection, JsonNode testType)
        {
            var copy = testType?.DeepClone();
            if (copy?["Positions"] is JsonArray positions)
            {
                foreach (var position in positions)
                {
                    store.Post($"{collection}/{copy["Id"]}/position/{position?["Id"]}", position);
                }

                copy.AsObject().Remove("Positions");
            }

            return Add(store, collection, copy, "Id");
        }

        /// <summary>A program posted to v2020q3 becomes a new instance of that program.</summary>
        private static JsonNode AddProgramInstance(DocumentStore store, string collection, JsonNode program)
        {
            var programId = (string)program["Id"];
            var instance = program.DeepClone().AsObject();
            instance["Id"] = Guid.NewGuid().ToString();
            instance["ProgramId"] = programId;
            instance["AddedDate"] = store.Get($"{collection}/{programId}")?["AddedDate"]?.DeepClone() ?? DateTime.UtcNow;
            instance["ModifiedDate"] = program["ModifiedDate"]?.DeepClone() ?? DateTime.UtcNow;
            store.Remove($"{collection}/{programId}");
            store.Post($"{collection}/{programId}", instance);
            return instance;
        }

        /// <summary>The athlete's posted test summaries that match, newest first.</summary>
        private static IEnumerable<JsonNode> History(DocumentStore store, string device, string team, string athlete, Func<JsonNode, bool> matches, int limit)
        {
            return store.Children($"/{device}/v2019q2/team/{team}/athlete/{athlete}/test", "summary")
                .Where(matches)
                .OrderByDescending(s => DateTime.TryParse((string)s["TestDateUTC"], CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out var date) ? date : default)
                .Take(limit);
        }

        private static bool Same(JsonNode node, string id)
        {
            return string.Equals(node?.ToString(), id, StringComparison.OrdinalIgnoreCase);
        }
    }
}
