// Stand-in for the invoicing API, for trying Util here: only the logo upload that Util posts.
// Settings: --ApiKey (the Authorization value it accepts), --LogoDir (where logos are saved), --urls.
var app = WebApplication.Create(args);
string key = app.Configuration["ApiKey"];
string dir = app.Configuration["LogoDir"] ?? "logos";

app.MapPost("/empresas/{empresaId}/logo", async (string empresaId, HttpRequest request) =>
{
    if (request.Headers.Authorization != key) return Results.Unauthorized();
    var file = request.HasFormContentType ? (await request.ReadFormAsync()).Files["logotipo"] : null;
    if (file == null) return Results.BadRequest();
    Directory.CreateDirectory(dir);
    using (var stream = File.Create(Path.Combine(dir, Path.GetFileName(file.FileName))))
        await file.CopyToAsync(stream);
    return Results.Ok(new { empresaId, arquivo = file.FileName, tamanho = file.Length });
});
app.Run();
