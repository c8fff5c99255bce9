// A caller of the library: registers a typed client for an Azure Functions back end from the base
// URL and key given as arguments, then sends a GET, a POST and a POST that the back end refuses.
using Dallatix.Commons.HttpUtilities;
using Dallatix.Commons.HttpUtilities.Client;
using Dallatix.Commons.HttpUtilities.Extensions;
using Microsoft.Extensions.DependencyInjection;

var services = new ServiceCollection();
// Registers OrderService as the typed client behind IOrderService, with settings filled by the
// delegate below. With AzureFunction, requests go under /api and carry the key in x-functions-key,
// as the client-option tests check.
services.AddHttpClient<IOrderService, OrderService, OrderServiceSettings>(
    options =>
    {
        // A missing argument becomes an empty string. The settings tests show that an empty base
        // URL or key makes resolving the client throw ArgumentException.
        options.BaseUrl = args.ElementAtOrDefault(0) ?? string.Empty;
        options.Key = args.ElementAtOrDefault(1) ?? string.Empty;
    },
    EClientOptions.AzureFunction);
using var serviceProvider = services.BuildServiceProvider();
var orderService = serviceProvider.GetRequiredService<IOrderService>();

// The dictionary is sent as an escaped query string, so the ampersand in the value reaches the
// back end as %26 instead of splitting the parameter.
using var found = await orderService.GetAsync("orders", new Dictionary<string, string> { ["customer"] = "Smith & Sons" });
Console.WriteLine($"GET: {found.StatusCode}, the back end saw {found.Content?.Method} {found.Content?.Path}{found.Content?.Query}");

using var created = await orderService.PostAsync("orders", new { Item = "book", Quantity = 2 });
Console.WriteLine($"POST: {created.StatusCode}, the back end saw {created.Content?.Method} {created.Content?.Path} with {created.Content?.Body}");

// ?status=409 makes the echo server reply 409 with the posted body. The ServiceError JSON
// therefore comes back and is read into refused.Error, not into Content.
using var refused = await orderService.PostAsync("orders?status=409", new ServiceError("ORDER_EXISTS", "Order 42 exists"));
Console.WriteLine($"POST refused: {(int)refused.StatusCode} {refused.StatusCode}, error {refused.Error?.Code}: {refused.Error?.Message}");

public class OrderServiceSettings : IHttpClientConfiguration
{
    public string BaseUrl { get; set; } = string.Empty;
    public string? Key { get; set; }
}

public record Echo(string Method, string Path, string? Query, string Body);

public interface IOrderService
{
    Task<HttpResponseDetails<Echo>> GetAsync(string path, IEnumerable<KeyValuePair<string, string>> queryParameters);
    Task<HttpResponseDetails<Echo>> PostAsync(string path, object body);
}

/// <summary>
/// Each method only forwards to an HttpClient extension method, on the client built from the
/// registration above.
/// </summary>
public class OrderService(HttpClient httpClient) : IOrderService
{
    public Task<HttpResponseDetails<Echo>> GetAsync(string path, IEnumerable<KeyValuePair<string, string>> queryParameters) =>
        httpClient.GetReadAsJsonAsync<Echo>(path, queryParameters);

    public Task<HttpResponseDetails<Echo>> PostAsync(string path, object body) =>
        httpClient.PostJsonReadAsJsonAsync<Echo>(path, body);
}
