/*
 * Builds a Polly policy that retries an HTTP call up to twice after an HttpRequestException, a 5xx
 * response or a 408 response, waiting between attempts.
 */
using System.Net;
using Polly;

namespace Dallatix.Commons.HttpUtilities.RetryPolicies;

public static class DefaultRetryPolicies
{
    /// <summary>
    /// Any status of 500 or above counts as transient, plus 408.
    /// </summary>
    private static readonly Func<HttpResponseMessage, bool> transientHttpStatusCodePredicate = response =>
        (int)response.StatusCode >= 500 || response.StatusCode == HttpStatusCode.RequestTimeout;

    private static readonly Func<DelegateResult<HttpResponseMessage>, TimeSpan, int, Context, Task> doNothing = (
        _,
        _,
        _,
        _) => Task.CompletedTask;

    public static IAsyncPolicy<HttpResponseMessage> GetDefaultHttpRetryPolicy() => Policy<HttpResponseMessage>
        .Handle<HttpRequestException>()
        .OrResult(transientHttpStatusCodePredicate)
        .WaitAndRetryAsync(
            retryCount: 2,
            (retryAttempt, result, _) =>
            {
                // Result is null when the attempt failed with an exception, hence the
                // null-conditional check.
                var response = result.Result;
                if (response?.StatusCode == HttpStatusCode.ServiceUnavailable)
                {
                    // Many services return 'Retry-After', but the .NET Http client doesn't parse it.
                    // When retrying too early, the result will again be 503 Service Unavailable.
                    return TimeSpan.FromSeconds(3);
                }

                // Otherwise the delay grows with the attempt number: one second before the first
                // retry, two before the second.
                return TimeSpan.FromSeconds(retryAttempt);
            },
            doNothing);
}
