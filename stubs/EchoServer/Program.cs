// Stand-in for the remote back end that the library's clients call (an Azure Functions app or any
// JSON web service), since none can be reached from here. It answers every method on every path:
// each reply has X-Hits, the number of requests with the same path and query so far; with
// ?status=NNN it replies with that status and the request's own body; otherwise it replies 200 with
// a JSON echo of the request (method, path, query, headers, body).
using System.Collections.Concurrent;

namespace EchoServer;

public static class Program
{
    public static void Main(string[] args) => Build(args).Run();

    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
        if (builder.Configuration["urls"] is null)
        {
            builder.WebHost.UseUrls("http://127.0.0.1:5080");
        }

        var app = builder.Build();
        var hits = new ConcurrentDictionary<string, int>();
        app.Run(async context =>
        {
            var request = context.Request;
            var key = $"{request.Path}{request.QueryString}";
            context.Response.Headers["X-Hits"] = hits.AddOrUpdate(key, 1, (_, count) => count + 1).ToString();
            if (int.TryParse(request.Query["status"], out var status))
            {
                context.Response.StatusCode = status;
                context.Response.ContentType = request.ContentType;
                await request.Body.CopyToAsync(context.Response.Body);
                return;
            }

            var body = await new StreamReader(request.Body).ReadToEndAsync();
            await context.Response.WriteAsJsonAsync(new
            {
                request.Method,
                Path = request.Path.Value,
                Query = request.QueryString.Value,
                Headers = request.Headers.ToDictionary(header => header.Key, header => header.Value.ToString()),
                Body = body,
            });
        });
        return app;
    }
}
