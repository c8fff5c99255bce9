/*
 * Exercises the HttpClient extension methods against the echo server from EchoServerFixture, with
 * a new client in each test. Each test sends a request, then compares what the server echoed back
 * (method, path, query, headers, body) with what the library recorded in RequestDetails. Appending
 * ?status=NNN makes the server reply with that status and the request's own body. The last tests
 * use this to choose exactly which error or malformed reply the library must parse.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Dallatix.Commons.HttpUtilities.Extensions;

namespace Dallatix.Commons.HttpUtilities.Tests;

[Collection(nameof(EchoServerFixture))]
public class HttpClientExtensionsTests(EchoServerFixture server)
{
    /// <summary>
    /// A space in a key and an ampersand in a value make the escaping visible: the first pair
    /// becomes a%20b=x%26y, and the whole array becomes EscapedQuery.
    /// </summary>
    private static readonly KeyValuePair<string, string>[] Query = [new("a b", "x&y"), new("page", "2")];
    private const string EscapedQuery = "?a%20b=x%26y&page=2";

    [Fact]
    public async Task Get_SendsTheEscapedQueryAndReadsJson()
    {
        using var client = server.CreateClient();

        using var result = await client.GetReadAsJsonAsync<Echo>("orders", Query);

        Assert.Equal(HttpStatusCode.OK, result.StatusCode);
        Assert.Equal(("GET", "/orders", EscapedQuery), (result.Content!.Method, result.Content.Path, result.Content.Query));
        Assert.Equal(client.BaseAddress, result.RequestDetails!.BaseAddress);
        // RequestDetails.Path keeps the relative path with the escaped query appended, while the
        // echo shows the server-side path with a leading slash.
        Assert.Equal("orders" + EscapedQuery, result.RequestDetails.Path);
        // Content stays null for a GET. It is also null in the PUT test, where an HttpContent is
        // passed directly; the JSON-body test checks that the same body object is stored.
        Assert.Null(result.RequestDetails.Content);
    }

    [Fact]
    public async Task Head_ReturnsTheRawResponseWithoutABody()
    {
        using var client = server.CreateClient();

        using var response = await client.HeadAsync("head", Query);

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        // X-Hits is 1 because no other test uses this path and query, and the server counts each
        // path-and-query key separately; the header still arrives although a HEAD reply carries no
        // body.
        Assert.Equal("1", response.Headers.GetValues("X-Hits").Single());
        Assert.Empty(await response.Content.ReadAsByteArrayAsync());
    }

    [Fact]
    public async Task PostJson_SendsTheBodyAsJsonAndReadsBytes()
    {
        using var client = server.CreateClient();
        var body = new { Item = "book", Quantity = 2 };

        using var result = await client.PostJsonReadAsByteArrayAsync("orders", Query, body);

        // The server writes camelCase JSON, so the bytes are read with web options, which match
        // property names case-insensitively against the PascalCase Echo record.
        var echo = JsonSerializer.Deserialize<Echo>(result.Content, JsonSerializerOptions.Web)!;
        Assert.Equal(("POST", "/orders", EscapedQuery), (echo.Method, echo.Path, echo.Query));
        // The sent body keeps the anonymous type's PascalCase names, unlike the camelCase echo
        // wrapped around it.
        Assert.Equal("{\"Item\":\"book\",\"Quantity\":2}", echo.Body);
        Assert.Equal("application/json", echo.Headers["Content-Type"]);
        Assert.Same(body, result.RequestDetails!.Content);
    }

    [Fact]
    public async Task Put_SendsTheContentAsIsAndReadsAString()
    {
        using var client = server.CreateClient();

        using var result = await client.PutReadAsStringAsync("notes/1", new StringContent("plain text"));

        var echo = JsonSerializer.Deserialize<Echo>(result.Content!, JsonSerializerOptions.Web)!;
        Assert.Equal(("PUT", "/notes/1", "plain text"), (echo.Method, echo.Path, echo.Body));
        Assert.Equal("notes/1", result.RequestDetails!.Path);
        Assert.Null(result.RequestDetails.Content);
    }

    [Fact]
    public async Task Patch_WithoutABody_SendsEmptyContent()
    {
        using var client = server.CreateClient();

        // With no content argument the PATCH still sends an empty body, which the server sees as
        // an empty string with Content-Length 0.
        using var response = await client.PatchAsync("orders/1", Query);

        var echo = (await response.Content.ReadFromJsonAsync<Echo>())!;
        Assert.Equal(("PATCH", "/orders/1", EscapedQuery, ""), (echo.Method, echo.Path, echo.Query, echo.Body));
        Assert.Equal("0", echo.Headers["Content-Length"]);
    }

    [Fact]
    public async Task DeleteJson_SendsABodyWithTheDelete()
    {
        using var client = server.CreateClient();
        var body = new { Reason = "duplicate" };

        using var result = await client.DeleteJsonReadAsJsonAsync<Echo>("orders/1", body);

        // A DELETE can carry a JSON body here, and the server echoes it like any other.
        Assert.Equal(("DELETE", "/orders/1", "{\"Reason\":\"duplicate\"}"), (result.Content!.Method, result.Content.Path, result.Content.Body));
        Assert.Same(body, result.RequestDetails!.Content);
    }

    [Fact]
    public async Task NullClient_ThrowsArgumentNullException()
    {
        HttpClient client = null!;

        // These verbs throw as soon as they are called, so Assert.Throws catches the exception
        // without awaiting any task.
        Assert.Throws<ArgumentNullException>(() => { _ = client.PostJsonAsync("orders", new { }); });
        Assert.Throws<ArgumentNullException>(() => { _ = client.PutReadIgnoreContentAsync("orders"); });
        Assert.Throws<ArgumentNullException>(() => { _ = client.PatchReadAsStringAsync("orders", Query, new StringContent("")); });
        Assert.Throws<ArgumentNullException>(() => { _ = client.DeleteAsync("orders", new StringContent("")); });
        // GET and HEAD are async methods: the same exception comes from the returned task.
        await Assert.ThrowsAsync<ArgumentNullException>(() => client.GetReadAsStringAsync("orders"));
        await Assert.ThrowsAsync<ArgumentNullException>(() => client.HeadAsync("orders"));
    }

    /// <summary>
    /// Three error bodies: a proper ServiceError JSON yields its own code and message, while JSON
    /// without a code and plain text both fall back to UNKNOWN_ERROR_CODE with the raw body as the
    /// message.
    /// </summary>
    [Theory]
    [InlineData("{\"code\":\"OUT_OF_STOCK\",\"message\":\"None left\"}", "OUT_OF_STOCK", "None left")]
    [InlineData("{\"message\":\"None left\"}", ServiceError.UNKNOWN_ERROR_CODE, "{\"message\":\"None left\"}")]
    [InlineData("Server on fire", ServiceError.UNKNOWN_ERROR_CODE, "Server on fire")]
    public async Task ErrorReply_IsReadIntoAServiceError(string replyBody, string expectedCode, string expectedMessage)
    {
        using var client = server.CreateClient();

        // Because of ?status=409, the server sends the request body back as the reply body, so
        // replyBody is exactly what the library parses as the error.
        using var result = await client.PutReadIgnoreContentAsync("stock?status=409", new StringContent(replyBody));

        Assert.Equal(HttpStatusCode.Conflict, result.StatusCode);
        Assert.Equal((expectedCode, expectedMessage), (result.Error!.Code, result.Error.Message));
    }

    [Fact]
    public async Task SuccessReplyThatIsNotTheJsonAskedFor_IsADeserializeError()
    {
        using var client = server.CreateClient();

        // With status=200 the server skips the JSON echo and returns a 200 whose body is "not
        // json". The library then reports a deserialise error that carries this text, instead of
        // throwing.
        using var result = await client.PostReadAsJsonAsync<Echo>("orders?status=200", new StringContent("not json"));

        Assert.Equal(HttpStatusCode.OK, result.StatusCode);
        Assert.Null(result.Content);
        Assert.Equal((ServiceError.JSON_DESERIALIZE_ERROR_CODE, "not json"), (result.Error!.Code, result.Error.Message));
    }
}
