// Stand-in for the maker's web API and file service: /api/{controller}/{action} answers the envelope with what it received, and /fm/FileStorage keeps files in a folder of its own.
// Options: --urls http://127.0.0.1:PORT, --store FOLDER (default "store"), --key KEY (the security key, default the library's default mwsk).
var builder = WebApplication.CreateBuilder(args);
builder.Services.ConfigureHttpJsonOptions(options => options.SerializerOptions.PropertyNamingPolicy = null);
var app = builder.Build();
var store = Path.GetFullPath(app.Configuration["store"] ?? "store");
var key = app.Configuration["key"] ?? "YOUR_SECURITY_KEY";
string Local(string path) => Path.Combine(store, path.TrimStart('/'));

var files = app.MapGroup("/fm/FileStorage");
files.MapPost("CreateDirectory", (string directoryName) =>
{
    Directory.CreateDirectory(Local(directoryName));
    return Results.Text("true");
});
files.MapPost("DeleteFile", (string filePath) =>
{
    if (!File.Exists(Local(filePath)))
    {
        return Results.Text("false");
    }
    File.Delete(Local(filePath));
    return Results.Text("true");
});
files.MapGet("ExploreDirectory", (string directoryName) =>
    Directory.Exists(Local(directoryName))
        ? Directory.GetFiles(Local(directoryName)).Select(p => directoryName + "/" + Path.GetFileName(p)).ToArray()
        : []);
files.MapPost("UploadFile", async (string destPath, HttpRequest request) =>
{
    var form = await request.ReadFormAsync();
    Directory.CreateDirectory(Path.GetDirectoryName(Local(destPath))!);
    using (var target = File.Create(Local(destPath)))
    {
        await form.Files[0].CopyToAsync(target);
    }
    return Results.Text("true");
});
files.MapGet("DownloadFile", (string filePath) =>
    File.Exists(Local(filePath)) ? Results.File(File.ReadAllBytes(Local(filePath))) : Results.NotFound());

app.Map("/api/{**route}", async (HttpRequest request) =>
{
    var data = new Dictionary<string, object>();
    foreach (var field in request.Query)
    {
        data[field.Key] = field.Value.ToString();
    }
    if (request.HasFormContentType)
    {
        var form = await request.ReadFormAsync();
        foreach (var field in form)
        {
            data[field.Key] = field.Value.ToString();
        }
        foreach (var name in form.Files.Select(f => f.Name).Distinct())
        {
            var sizes = form.Files.GetFiles(name).Select(f => f.Length).ToArray();
            data[name] = sizes.Length == 1 ? sizes[0] : sizes;
        }
    }
    if (data.TryGetValue("srqK", out var given) && (string)given != key)
    {
        return Results.Json(new { Results = "error", Error = "Access Denied" });
    }
    return Results.Json(new { Results = "OK", Error = "", Data = data });
});

app.Run();
