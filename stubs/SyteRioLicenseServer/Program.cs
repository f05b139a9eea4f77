// Stands in for the licence server of SyteRio ("Iris"): the server LicenseClient.Activate posts
// to (POST <server>/v1/licenses/activate, form fields license_key and instance_name). The real
// server and its key records are not part of this project, so this one refuses every key, the
// way such a server answers a key it doesn't know: 400 with activated = false and the reason.
// Usage: dotnet run --project stubs/SyteRioLicenseServer [-- http://127.0.0.1:8741/]
using System.Net;
using System.Text;
using System.Text.Json;

string prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:8741/";
using var listener = new HttpListener();
listener.Prefixes.Add(prefix);
listener.Start();
Console.WriteLine("licence server stand-in on " + prefix + " - refuses every key");
while (true)
{
    HttpListenerContext ctx = listener.GetContext();
    var res = ctx.Response;
    object body;
    if (ctx.Request.HttpMethod == "POST" && ctx.Request.Url!.AbsolutePath.TrimEnd('/') == "/v1/licenses/activate")
    {
        string form = new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd();
        string key = System.Web.HttpUtility.ParseQueryString(form)["license_key"] ?? "";
        res.StatusCode = 400;
        body = new Dictionary<string, object?> {
            ["activated"] = false,
            ["error"] = key.Length == 0 ? "license_key is required." : "this licence server stand-in holds no keys, so it activates none.",
            ["license_key"] = null, ["instance"] = null, ["meta"] = null };
        Console.WriteLine("refused activation of " + key);
    }
    else
    {
        res.StatusCode = 404;
        body = new Dictionary<string, object?> { ["error"] = "not found" };
    }
    byte[] bytes = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(body));
    res.ContentType = "application/json";
    res.ContentLength64 = bytes.Length;
    res.OutputStream.Write(bytes);
    res.Close();
}
