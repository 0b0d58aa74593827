// Stand-in for the app's sync server: serves the app's REST calls from a JSON data file that is read on
// every request and written back on every change.
using System.Collections.Concurrent;
using System.Globalization;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

var cfg = new ConfigurationBuilder().AddCommandLine(args).Build();
ServerApp.Create(cfg["data"] ?? "data.json", cfg["urls"] ?? "http://localhost:5080").Run();

public static class ServerApp
{
    public static WebApplication Create(string dataFile, string url)
    {
        var builder = WebApplication.CreateBuilder();
        builder.WebHost.UseUrls(url);
        builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
        builder.Services.ConfigureHttpJsonOptions(o =>
        {
            o.SerializerOptions.PropertyNamingPolicy = null;
            o.SerializerOptions.PropertyNameCaseInsensitive = true;
        });
        var app = builder.Build();

        var file = Path.GetFullPath(dataFile);
        var noteImages = Path.Combine(Path.GetDirectoryName(file), "images");
        var tokens = new ConcurrentDictionary<string, (string User, string Registration)>();
        var gate = new object();
        var fileOptions = new JsonSerializerOptions { WriteIndented = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        // Dates in the file are as of its BaseDate: reading moves every date (BaseDate too) to today.
        JsonObject Load()
        {
            var d = JsonNode.Parse(File.ReadAllText(file)).AsObject();
            var days = (DateTime.Today - Date(d["BaseDate"])).Days;
            if (days != 0) Shift(d, days);
            return d;
        }

        void Save(JsonObject d) => File.WriteAllText(file, d.ToJsonString(fileOptions));

        long Next(JsonObject d)
        {
            var t = Top(d) + 1;
            d["Timestamp"] = t;
            return t;
        }

        string User(HttpContext c) => (string)c.Items["user"];

        // Copies an item for an answer: no server-only fields, picture paths made absolute.
        JsonObject Out(JsonNode n, HttpRequest r)
        {
            var o = n.DeepClone().AsObject();
            o.Remove("UserName");
            o.Remove("UnassignedFrom");
            var host = $"{r.Scheme}://{r.Host}/";
            foreach (var (x, k) in new[] { (o, "PropertyPictureUrl") }
                .Concat((o["PropertyPictures"]?.AsArray() ?? []).Select(p => (p.AsObject(), "Uri")))
                .Concat((o["Images"]?.AsArray() ?? []).Select(p => (p.AsObject(), "ImageUrl"))))
                if ((string)x[k] is string u && !u.Contains("://"))
                    x[k] = host + u;
            return o;
        }

        IResult Events(HttpContext c, bool archive)
        {
            var q = c.Request.Query;
            var user = User(c);
            var since = long.Parse(q["timeStamp"]);
            DateTime from = Date(q["startDate"].ToString()), to = Date(q["endDate"].ToString());
            lock (gate)
            {
                var d = Load();
                var tasks = d["Tasks"].AsArray();
                var mine = tasks.Where(t => (string)t["UserName"] == user).ToList();
                var fresh = mine.Where(t => (long)t["Timestamp"] > since && Date(t["AssignedDate"]) >= from
                    && Date(t["AssignedDate"]) <= to && (!archive || (int)t["TaskStatus"] is 5 or 6)).ToList();
                bool Same(JsonNode a, JsonNode b) => (string)a["PropertyId"] == (string)b["PropertyId"];
                return Results.Json(new JsonObject
                {
                    ["PropertyEvents"] = new JsonArray(d["Properties"].AsArray()
                        .Where(h => fresh.Any(t => Same(t, h)) || (long?)h["Timestamp"] > since && mine.Any(t => Same(t, h)))
                        .Select(h =>
                        {
                            var o = Out(h, c.Request);
                            o["Tasks"] = new JsonArray(fresh.Where(t => Same(t, h)).Select(t => Out(t, c.Request)).ToArray());
                            return o;
                        }).ToArray()),
                    ["Timestamp"] = Top(d),
                    ["UnassignedEvents"] = new JsonArray(tasks
                        .Where(t => (string)t["UserName"] != user && (long?)t["UnassignedFrom"]?[user] > since)
                        .Select(t => t["EventId"].DeepClone()).ToArray()),
                    ["EventNotes"] = new JsonArray(d["EventNotes"].AsArray()
                        .Where(n => (long)n["Timestamp"] > since && mine.Any(t => (int)t["EventId"] == (int)n["EventId"]))
                        .Select(n => Out(n, c.Request)).ToArray())
                });
            }
        }

        app.MapPost("token", async (HttpRequest r) =>
        {
            var f = await r.ReadFormAsync();
            string user = f["username"], password = f["password"];
            JsonObject d;
            lock (gate) d = Load();
            if (f["grant_type"] != "password" || password == null || (string)d["Users"][user ?? ""] != password)
                return Results.BadRequest(new { error = "invalid_grant" });
            var token = Guid.NewGuid().ToString("N");
            var registration = string.IsNullOrEmpty(f["pushDeviceToken"]) ? null : Guid.NewGuid().ToString();
            tokens[token] = (user, registration);
            return Results.Json(new { access_token = token, token_type = "bearer", expires_in = 86400, userName = user, pushRegistrationId = registration });
        });

        app.MapGet("images/{name}", (string name) =>
        {
            var path = new[] { noteImages, Path.Combine(AppContext.BaseDirectory, "images") }
                .Select(p => Path.Combine(p, Path.GetFileName(name))).FirstOrDefault(File.Exists);
            return path == null ? Results.NotFound() : Results.File(path, name.EndsWith(".png") ? "image/png" : "image/jpeg");
        });

        var api = app.MapGroup("api/tasks");
        api.MapGet("PingSilent", () => Results.Ok());
        api.MapGet("LogOutAnonymous", (string user, string registrationId) =>
        {
            foreach (var t in tokens.Where(t => t.Value.User == user && (t.Value.Registration ?? "") == (registrationId ?? "")))
                tokens.TryRemove(t.Key, out _);
            return Results.Ok();
        });

        var auth = api.MapGroup("").AddEndpointFilter(async (ctx, next) =>
        {
            var h = (string)ctx.HttpContext.Request.Headers.Authorization ?? "";
            if (!h.StartsWith("Bearer ") || !tokens.TryGetValue(h[7..], out var t))
                return Results.Unauthorized();
            ctx.HttpContext.Items["user"] = t.User;
            ctx.HttpContext.Items["token"] = h[7..];
            return await next(ctx);
        });

        auth.MapGet("Logout", (HttpContext c) => tokens.TryRemove((string)c.Items["token"], out _) ? Results.Ok() : Results.NotFound());
        auth.MapGet("GetPropertyEventInformationForUser", (HttpContext c) => Events(c, false));
        auth.MapGet("GetArchivedPropertyEventInformationForUser", (HttpContext c) => Events(c, true));

        auth.MapPut("UpdateTaskStatus", (HttpContext c, JsonObject body) =>
        {
            lock (gate)
            {
                var d = Load();
                var answers = new JsonArray();
                foreach (var r in body["Tasks"].AsArray())
                {
                    var t = d["Tasks"].AsArray().FirstOrDefault(t => (int)t["EventId"] == (int)r["EventId"] && (string)t["UserName"] == User(c));
                    var ok = t != null && (long)t["Timestamp"] == (long)r["Timestamp"];
                    if (ok)
                    {
                        t["TaskStatus"] = (int)r["TaskStatus"];
                        t["TaskStatusDateTime"] = r["TaskStatusDateTime"]?.DeepClone();
                        if (r["MeterReadings"] is JsonArray m)
                            t["MeterReadings"] = m.DeepClone();
                        t["Timestamp"] = Next(d);
                    }
                    answers.Add(new JsonObject { ["EventId"] = (int)r["EventId"], ["Succeeded"] = ok, ["Timestamp"] = (long?)t?["Timestamp"] ?? 0 });
                }
                if (answers.Any(a => (bool)a["Succeeded"]))
                    Save(d);
                return Results.Json(new JsonObject { ["UpdatedTasks"] = answers });
            }
        });

        auth.MapPost("CreateEventNote", (HttpContext c, JsonObject body) =>
        {
            lock (gate)
            {
                var d = Load();
                var notes = d["EventNotes"].AsArray();
                if (!d["Tasks"].AsArray().Any(t => (int)t["EventId"] == (int)body["EventId"] && (string)t["UserName"] == User(c)))
                    return Results.BadRequest();
                var id = notes.Select(n => (int)n["Id"]).DefaultIfEmpty().Max() + 1;
                var imageId = notes.SelectMany(n => n["Images"]?.AsArray() ?? []).Select(i => (int)i["Id"]).DefaultIfEmpty().Max();
                var images = new JsonArray();
                Directory.CreateDirectory(noteImages);
                foreach (var i in body["Images"]?.AsArray() ?? [])
                {
                    var bytes = Convert.FromBase64String((string)i["ImageData"]);
                    var name = $"note{id}_{++imageId}" + (bytes[0] == 0x89 ? ".png" : ".jpg");
                    File.WriteAllBytes(Path.Combine(noteImages, name), bytes);
                    images.Add(new JsonObject { ["Id"] = imageId, ["EventNoteId"] = id, ["ImageUrl"] = "images/" + name });
                }
                var note = new JsonObject
                {
                    ["Id"] = id,
                    ["Title"] = body["Title"]?.DeepClone(),
                    ["Description"] = body["Description"]?.DeepClone(),
                    ["CreatedDate"] = body["CreatedDate"]?.DeepClone(),
                    ["EventId"] = (int)body["EventId"],
                    ["Images"] = images,
                    ["Timestamp"] = Next(d)
                };
                notes.Add(note);
                Save(d);
                return Results.Json(Out(note, c.Request));
            }
        });

        return app;
    }

    static DateTime Date(JsonNode n) => Date((string)n);

    static DateTime Date(string s) => DateTime.Parse(s, CultureInfo.InvariantCulture);

    // Highest stamp in the file, so hand-edited stamps above the counter still count.
    static long Top(JsonObject d) => d["Tasks"].AsArray().Concat(d["EventNotes"].AsArray()).Concat(d["Properties"].AsArray())
        .SelectMany(x => (x["UnassignedFrom"]?.AsObject().Select(p => p.Value) ?? []).Append(x["Timestamp"]))
        .Append(d["Timestamp"]).Max(n => (long?)n ?? 0);

    // Moves every string that starts with a yyyy-MM-dd date by the given number of days.
    static void Shift(JsonNode n, int days)
    {
        var children = n is JsonObject o ? o.Select(p => p.Value) : n as JsonArray ?? [];
        foreach (var c in children.ToList())
            if (c is JsonValue v && v.TryGetValue(out string s) && s.Length >= 10
                && DateTime.TryParseExact(s[..10], "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var day))
                v.ReplaceWith(day.AddDays(days).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + s[10..]);
            else if (c != null)
                Shift(c, days);
    }
}
