/*
 * Stand-in for the generated MapView REST client (Ixdalin.MapView.Client): the factory, the
 * options and the client with its operation groups. Each call becomes a request through the
 * in-process transport and is served by DataStore.Instance; the bearer token comes from
 * options.AccessTokenProvider on every call (Discovery is anonymous).
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using DataService;
using Ixdalin.MapView.Client.Models;

namespace Ixdalin.MapView.Client
{
    public class MapViewClientOptions
    {
        /// <summary>
        /// Called on every request for the bearer token.
        /// </summary>
        public Func<Task<string>> AccessTokenProvider { get; set; }
    }

    public interface IMapViewClientFactory
    {
        Task<IMapViewClient> CreateAsync(Uri baseUri, Action<MapViewClientOptions> configure = null);
    }

    public class MapViewClientFactory : IMapViewClientFactory
    {
        public Task<IMapViewClient> CreateAsync(Uri baseUri, Action<MapViewClientOptions> configure = null)
        {
            var options = new MapViewClientOptions();
            configure?.Invoke(options);
            IMapViewClient client = new MapViewClient(new InProcessTransport(baseUri, options.AccessTokenProvider, null));
            return Task.FromResult(client);
        }
    }

    public interface IMapViewClient : IDisposable
    {
        /// <summary>
        /// Identifies this client instance; callers pass it as clientId on every change.
        /// </summary>
        string Id { get; }
        IScenes Scenes { get; }
        ISceneImages SceneImages { get; }
        ISceneNodes SceneNodes { get; }
        IClaims Claims { get; }
        IDivisions Divisions { get; }
        IVersion Version { get; }
        IDiscovery Discovery { get; }
        IAccessEvents AccessEvents { get; }
        IPhotos Photos { get; }
        IConfigs Configs { get; }
    }

    public interface IScenes
    {
        Task<SceneQueryResult> QueryAsync(CancellationToken cancellationToken = default);
        Task<SceneInfo> GetAsync(int id, CancellationToken cancellationToken = default);
        Task<SceneInfo> CreateAsync(string clientId, SceneInfo body, CancellationToken cancellationToken = default);
        Task<SceneInfo> UpdateAsync(int id, string clientId, SceneInfo body, CancellationToken cancellationToken = default);
        Task DeleteAsync(int id, string clientId, byte[] concurrencyCheckToken = null, CancellationToken cancellationToken = default);
        Task SetHomeSceneAsync(int id, string clientId, CancellationToken cancellationToken = default);
    }

    public interface ISceneImages
    {
        Task<SceneImageQueryResult> QueryAsync(int? sceneId = null, CancellationToken cancellationToken = default);
        Task<SceneImageInfo> CreateAsync(string clientId, SceneImageInfo body, CancellationToken cancellationToken = default);
        Task<SceneImageInfo> UpdateAsync(int sceneId, string clientId, SceneImageInfo body, CancellationToken cancellationToken = default);
    }

    public interface ISceneNodes
    {
        Task<SceneNodeQueryResult> QueryAsync(int? sceneId = null, CancellationToken cancellationToken = default);
        Task<SceneNodeInfo> CreateAsync(string clientId, SceneNodeInfo body, CancellationToken cancellationToken = default);
        Task<SceneNodeInfo> UpdateAsync(int id, string clientId, SceneNodeInfo body, CancellationToken cancellationToken = default);
        Task DeleteAsync(int id, string clientId, CancellationToken cancellationToken = default);
    }

    public interface IClaims
    {
        Task<ClaimsResult> GetAsync(CancellationToken cancellationToken = default);
    }

    public interface IDivisions
    {
        Task<DivisionsResult> GetAsync(CancellationToken cancellationToken = default);
    }

    public interface IVersion
    {
        Task<VersionsResult> GetAsync(CancellationToken cancellationToken = default);
    }

    public interface IDiscovery
    {
        Task<DiscoveryDocument> GetAsync(CancellationToken cancellationToken = default);
    }

    public interface IAccessEvents
    {
        /// <summary>
        /// The latest events of the filter's devices, newest first. correlationId is not used.
        /// </summary>
        Task<IList<AccessEvent>> GetLatestAsync(string correlationId, AccessEventsFilterRequest filter, CancellationToken cancellationToken = default);
    }

    public interface IPhotos
    {
        /// <summary>
        /// The photo of a credential holder, or null when there is none.
        /// </summary>
        Task<CredentialHolderPhoto> GetAsync(string credentialHolderId, CancellationToken cancellationToken = default);
    }

    public interface IConfigs
    {
        /// <summary>
        /// The signed-in user's configuration, or null when the user has none yet.
        /// </summary>
        Task<ConfigModel> QueryByUserAsync(CancellationToken cancellationToken = default);
        Task UpdateAsync(ConfigModel body, CancellationToken cancellationToken = default);
    }

    internal sealed class MapViewClient : IMapViewClient, IScenes, ISceneImages, ISceneNodes, IClaims, IDivisions, IVersion,
        IDiscovery, IAccessEvents, IPhotos, IConfigs
    {
        private static DataStore Store => DataStore.Instance;

        private readonly InProcessTransport _transport;

        public MapViewClient(InProcessTransport transport)
        {
            _transport = transport;
        }

        public string Id { get; } = Guid.NewGuid().ToString();
        public IScenes Scenes => this;
        public ISceneImages SceneImages => this;
        public ISceneNodes SceneNodes => this;
        public IClaims Claims => this;
        public IDivisions Divisions => this;
        public IVersion Version => this;
        public IDiscovery Discovery => this;
        public IAccessEvents AccessEvents => this;
        public IPhotos Photos => this;
        public IConfigs Configs => this;

        public void Dispose() => _transport.Dispose();

        Task<SceneQueryResult> IScenes.QueryAsync(CancellationToken cancellationToken)
            => _transport.SendAsync(HttpMethod.Get, "api/scenes", c => Store.QueryScenes(c), cancellationToken);

        Task<SceneInfo> IScenes.GetAsync(int id, CancellationToken cancellationToken)
            => _transport.SendAsync(HttpMethod.Get, $"api/scenes/{id}", c => Store.GetScene(c, id), cancellationToken);

        /// <summary>
        /// None of the change calls in this client pass clientId on to the store, so this stub
        /// drops it, whereas the generated REST client sends it with the request.
        /// </summary>
        Task<SceneInfo> IScenes.CreateAsync(string clientId, SceneInfo body, CancellationToken cancellationToken)
            => _transport.SendAsync(HttpMethod.Post, "api/scenes", c => Store.CreateScene(c, body), cancellationToken);

        Task<SceneInfo> IScenes.UpdateAsync(int id, string clientId, SceneInfo body, CancellationToken cancellationToken)
            => _transport.SendAsync(HttpMethod.Put, $"api/scenes/{id}", c => Store.UpdateScene(c, id, body), cancellationToken);

        Task IScenes.DeleteAsync(int id, string clientId, byte[] concurrencyCheckToken, CancellationToken cancellationToken)
            => _transport.SendAsync(HttpMethod.Delete, $"api/scenes/{id}", c => Store.DeleteScene(c, id, concurrencyCheckToken), cancellationToken);

        Task IScenes.SetHomeSceneAsync(int id, string clientId, CancellationToken cancellationToken)
            => _transport.SendAsync(HttpMethod.Put, $"api/scenes/{id}/home", c => Store.SetHomeScene(c, id), cancellationToken);

        Task<SceneImageQueryResult> ISceneImages.QueryAsync(int? sceneId, CancellationToken cancellationToken)
            => _transport.SendAsync(HttpMethod.Get, $"api/sceneimages?sceneId={sceneId}", c => Store.QuerySceneImages(c, sceneId), cancellationToken);

        Task<SceneImageInfo> ISceneImages.CreateAsync(string clientId, SceneImageInfo body, CancellationToken cancellationToken)
            => _transport.SendAsync(HttpMethod.Post, "api/sceneimages", c => Store.CreateSceneImage(c, body), cancellationToken);

        Task<SceneImageInfo> ISceneImages.UpdateAsync(int sceneId, string clientId, SceneImageInfo body, CancellationToken cancellationToken)
            => _transport.SendAsync(HttpMethod.Put, $"api/sceneimages/{sceneId}", c => Store.UpdateSceneImage(c, sceneId, body), cancellationToken);

        Task<SceneNodeQueryResult> ISceneNodes.QueryAsync(int? sceneId, CancellationToken cancellationToken)
            => _transport.SendAsync(HttpMethod.Get, $"api/scenenodes?sceneId={sceneId}", c => Store.QuerySceneNodes(c, sceneId), cancellationToken);

        Task<SceneNodeInfo> ISceneNodes.CreateAsync(string clientId, SceneNodeInfo body, CancellationToken cancellationToken)
            => _transport.SendAsync(HttpMethod.Post, "api/scenenodes", c => Store.CreateSceneNode(c, body), cancellationToken);

        Task<SceneNodeInfo> ISceneNodes.UpdateAsync(int id, string clientId, SceneNodeInfo body, CancellationToken cancellationToken)
            => _transport.SendAsync(HttpMethod.Put, $"api/scenenodes/{id}", c => Store.UpdateSceneNode(c, id, body), cancellationToken);

        Task ISceneNodes.DeleteAsync(int id, string clientId, CancellationToken cancellationToken)
            => _transport.SendAsync(HttpMethod.Delete, $"api/scenenodes/{id}", c => Store.DeleteSceneNode(c, id), cancellationToken);

        Task<ClaimsResult> IClaims.GetAsync(CancellationToken cancellationToken)
            => _transport.SendAsync(HttpMethod.Get, "api/claims", c => Store.GetClaims(c), cancellationToken);

        Task<DivisionsResult> IDivisions.GetAsync(CancellationToken cancellationToken)
            => _transport.SendAsync(HttpMethod.Get, "api/divisions", c => Store.GetDivisions(c), cancellationToken);

        Task<VersionsResult> IVersion.GetAsync(CancellationToken cancellationToken)
            => _transport.SendAsync(HttpMethod.Get, "api/versions", c => Store.GetVersions(c), cancellationToken);

        Task<DiscoveryDocument> IDiscovery.GetAsync(CancellationToken cancellationToken)
            => _transport.SendAsync(HttpMethod.Get, "api/discovery", c => Store.GetDiscovery(), cancellationToken, anonymous: true);

        Task<IList<AccessEvent>> IAccessEvents.GetLatestAsync(string correlationId, AccessEventsFilterRequest filter, CancellationToken cancellationToken)
            => _transport.SendAsync(HttpMethod.Post, "api/accessevents/latest", c => Store.GetLatestAccessEvents(c, filter), cancellationToken);

        Task<CredentialHolderPhoto> IPhotos.GetAsync(string credentialHolderId, CancellationToken cancellationToken)
            => _transport.SendAsync(HttpMethod.Get, $"api/photos/{Uri.EscapeDataString(credentialHolderId ?? string.Empty)}", c => Store.GetPhoto(c, credentialHolderId), cancellationToken);

        Task<ConfigModel> IConfigs.QueryByUserAsync(CancellationToken cancellationToken)
            => _transport.SendAsync(HttpMethod.Get, "api/configs/user", c => Store.GetConfig(c), cancellationToken);

        Task IConfigs.UpdateAsync(ConfigModel body, CancellationToken cancellationToken)
            => _transport.SendAsync(HttpMethod.Put, "api/configs/user", c => Store.UpdateConfig(c, body), cancellationToken);
    }
}
