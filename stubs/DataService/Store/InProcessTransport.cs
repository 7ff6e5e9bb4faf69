/*
 * Stand-in for the HTTP transport of the generated REST clients. Every client call becomes an
 * HttpRequestMessage (bearer token from the client's AccessTokenProvider) that runs through the
 * client's DelegatingHandlers to an in-process terminal handler, which does the work on the
 * DataStore. A StoreException becomes a non-2xx response, which the caller receives as
 * Microsoft.Rest.HttpOperationException with Response.StatusCode set, like a REST client would.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Rest;

namespace DataService
{
    /// <summary>
    /// What the terminal handler knows about a request: the caller's access token and the
    /// x-sessionid header.
    /// </summary>
    public sealed class RequestContext
    {
        public RequestContext(string accessToken, Guid? sessionId)
        {
            AccessToken = accessToken;
            SessionId = sessionId;
        }

        public string AccessToken { get; }
        public Guid? SessionId { get; }
    }

    /// <summary>
    /// A failed server operation; the transport answers with StatusCode.
    /// </summary>
    public sealed class StoreException : Exception
    {
        public StoreException(HttpStatusCode statusCode, string message) : base(message)
        {
            StatusCode = statusCode;
        }

        public HttpStatusCode StatusCode { get; }
    }

    internal sealed class InProcessTransport : IDisposable
    {
        private static readonly HttpRequestOptionsKey<Action<RequestContext>> _workKey = new("DataService.Work");

        private readonly Uri _baseUri;
        private readonly Func<Task<string>> _accessTokenProvider;
        private readonly HttpMessageInvoker _invoker;

        public InProcessTransport(Uri baseUri, Func<Task<string>> accessTokenProvider, IList<DelegatingHandler> handlers)
        {
            var text = (baseUri ?? throw new ArgumentNullException(nameof(baseUri))).AbsoluteUri;
            _baseUri = new Uri(text.EndsWith("/") ? text : text + "/");
            _accessTokenProvider = accessTokenProvider;

            // The chain is built once: a DelegatingHandler cannot be re-wired after its first send.
            HttpMessageHandler pipeline = new StoreHandler();
            foreach (var handler in (handlers ?? Array.Empty<DelegatingHandler>()).Reverse())
            {
                handler.InnerHandler = pipeline;
                pipeline = handler;
            }

            _invoker = new HttpMessageInvoker(pipeline, disposeHandler: true);
        }

        /// <summary>
        /// Sends one request; work runs in the terminal handler and its result is returned.
        /// </summary>
        public async Task<T> SendAsync<T>(HttpMethod method, string path, Func<RequestContext, T> work,
            CancellationToken cancellationToken, bool anonymous = false)
        {
            var request = new HttpRequestMessage(method, new Uri(_baseUri, path));
            if (!anonymous && _accessTokenProvider != null)
            {
                var token = await _accessTokenProvider().ConfigureAwait(false);
                if (!string.IsNullOrEmpty(token))
                {
                    request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
                }
            }

            T result = default;
            request.Options.Set(_workKey, context => result = work(context));

            var response = await _invoker.SendAsync(request, cancellationToken).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                var content = response.Content == null ? null : await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
                throw new HttpOperationException($"Operation returned an invalid status code '{response.StatusCode}': {content}")
                {
                    Request = new HttpRequestMessageWrapper(request, null),
                    Response = new HttpResponseMessageWrapper(response, content)
                };
            }

            response.Dispose();
            request.Dispose();
            return result;
        }

        public Task SendAsync(HttpMethod method, string path, Action<RequestContext> work, CancellationToken cancellationToken)
        {
            return SendAsync<object>(method, path, context =>
            {
                work(context);
                return null;
            }, cancellationToken);
        }

        public void Dispose()
        {
            _invoker.Dispose();
        }

        /// <summary>
        /// The in-process end of the chain: reads token and session id from the request and runs
        /// the work the request carries.
        /// </summary>
        private sealed class StoreHandler : HttpMessageHandler
        {
            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                cancellationToken.ThrowIfCancellationRequested();

                var token = request.Headers.Authorization?.Scheme == "Bearer" ? request.Headers.Authorization.Parameter : null;
                Guid? sessionId = null;
                if (request.Headers.TryGetValues("x-sessionid", out var values) && Guid.TryParse(values.FirstOrDefault(), out var parsed))
                {
                    sessionId = parsed;
                }

                HttpResponseMessage response;
                try
                {
                    if (!request.Options.TryGetValue(_workKey, out var work))
                    {
                        throw new StoreException(HttpStatusCode.NotFound, "No operation for " + request.RequestUri);
                    }

                    work(new RequestContext(token, sessionId));
                    response = new HttpResponseMessage(HttpStatusCode.OK);
                }
                catch (StoreException ex)
                {
                    response = new HttpResponseMessage(ex.StatusCode) { Content = new StringContent(ex.Message) };
                }

                response.RequestMessage = request;
                return Task.FromResult(response);
            }
        }
    }
}
