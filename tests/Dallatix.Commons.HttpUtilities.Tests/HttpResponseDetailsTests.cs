/*
 * Checks the HttpResponseDetails helpers on replies from the echo server: the two Ensure methods,
 * WithContent and GetLogData, and disposal. Each reply is shaped with ?status=NNN so the server
 * returns the chosen status and the posted body unchanged.
 */
using System.Net;
using Dallatix.Commons.HttpUtilities.Extensions;

namespace Dallatix.Commons.HttpUtilities.Tests;

[Collection(nameof(EchoServerFixture))]
public class HttpResponseDetailsTests(EchoServerFixture server)
{
    [Fact]
    public async Task Ensure_ThrowsOnAnErrorStatus_AndOnASuccessWithoutContent()
    {
        using var client = server.CreateClient();

        using var notFound = await client.GetReadAsStringAsync("orders/9?status=404");
        // A 200 whose body is the JSON literal null: the status check passes, but
        // EnsureSuccessfulWithContent throws because Content is null.
        using var nullBody = await client.PostReadAsJsonAsync<Echo>("orders?status=200", new StringContent("null"));

        Assert.Throws<HttpRequestException>(notFound.EnsureSuccessStatusCode);
        nullBody.EnsureSuccessStatusCode();
        Assert.Throws<HttpRequestException>(nullBody.EnsureSuccessfulWithContent);
    }

    [Fact]
    public async Task WithContentAndGetLogData_KeepTheStatusErrorAndRequest()
    {
        using var client = server.CreateClient();
        using var refused = await client.PostReadIgnoreContentAsync(
            "orders?status=409", new StringContent("{\"code\":\"ORDER_EXISTS\",\"message\":\"Order 42 exists\"}"));
        using var found = await client.GetReadIgnoreContentAsync("orders/42");

        // WithContent gives a typed result with new content while keeping the status and the same
        // Error and RequestDetails objects, as the Same assertions check.
        var typed = refused.WithContent(42);

        Assert.Equal((HttpStatusCode.Conflict, 42), (typed.StatusCode, typed.Content));
        Assert.Same(refused.Error, typed.Error);
        Assert.Same(refused.RequestDetails, typed.RequestDetails);
        // For an error reply, the log data adds the error's code and message to the status code.
        Assert.Equal(
            new Dictionary<string, object?> { ["StatusCode"] = HttpStatusCode.Conflict, ["ErrorCode"] = "ORDER_EXISTS", ["ErrorMessage"] = "Order 42 exists" },
            refused.GetLogData());
        // A reply without an error gives log data holding only the status code.
        Assert.Equal(new Dictionary<string, object?> { ["StatusCode"] = HttpStatusCode.OK }, found.GetLogData());
    }

    [Fact]
    public async Task Dispose_DisposesTheResponseMessage()
    {
        var details = new HttpResponseDetails { ResponseMessage = new HttpResponseMessage { Content = new StringContent("body") } };

        details.Dispose();

        await Assert.ThrowsAsync<ObjectDisposedException>(() => details.ResponseMessage.Content.ReadAsStringAsync());
    }
}
