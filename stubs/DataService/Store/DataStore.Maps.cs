/*
 * Stand-in for the MapView API server's scene data: scenes (a tree by ParentSceneId), one image per
 * scene and the scene nodes, with concurrency tokens (a stale token is refused with 409 Conflict).
 * Every change raises MapEntityChanged tagged with the caller's access token.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Ixdalin.MapView.Client.Models;
using Newtonsoft.Json;

namespace DataService
{
    public sealed partial class DataStore
    {
        private readonly List<SceneInfo> _scenes = new List<SceneInfo>();
        private readonly List<SceneImageInfo> _sceneImages = new List<SceneImageInfo>();
        private readonly List<SceneNodeInfo> _sceneNodes = new List<SceneNodeInfo>();
        private int _nextSceneId;
        private int _nextSceneNodeId;

        internal SceneQueryResult QueryScenes(RequestContext context)
        {
            lock (_sync)
            {
                var user = Authenticate(context);
                return new SceneQueryResult { Scenes = _scenes.Select(s => ToResponse(user, s)).ToList() };
            }
        }

        internal SceneInfo GetScene(RequestContext context, int id)
        {
            lock (_sync)
            {
                var user = Authenticate(context);
                return ToResponse(user, FindScene(id));
            }
        }

        internal SceneInfo CreateScene(RequestContext context, SceneInfo body)
        {
            return ChangeEntity(context, () =>
            {
                ValidateScene(body, null);
                var scene = new SceneInfo
                {
                    Id = ++_nextSceneId,
                    Name = body.Name,
                    Description = body.Description,
                    ParentSceneId = body.ParentSceneId,
                    DivisionId = body.DivisionId,
                    ConcurrencyToken = NextConcurrencyToken()
                };
                _scenes.Add(scene);
                return (scene, EntityChange.Created);
            });
        }

        internal SceneInfo UpdateScene(RequestContext context, int id, SceneInfo body)
        {
            var changes = new List<MapEntityChangedEventArgs>();
            SceneInfo result;
            lock (_sync)
            {
                var user = Authenticate(context);
                var scene = FindScene(id);
                CheckToken(scene.ConcurrencyToken, body?.ConcurrencyToken, "scene " + id);
                ValidateScene(body, scene);

                scene.Name = body.Name;
                scene.Description = body.Description;
                scene.ParentSceneId = body.ParentSceneId;
                scene.DivisionId = body.DivisionId;
                scene.IsHome = body.IsHome;
                scene.ConcurrencyToken = NextConcurrencyToken();
                changes.Add(MapChange(EntityChange.Updated, scene, context));
                if (scene.IsHome)
                {
                    ClearOtherHomes(scene, changes, context);
                }

                result = ToResponse(user, scene);
            }

            PublishMapChanges(changes);
            return result;
        }

        /// <summary>
        /// Deletes the scene with its whole subtree, their images and scene nodes.
        /// </summary>
        internal void DeleteScene(RequestContext context, int id, byte[] concurrencyCheckToken)
        {
            var changes = new List<MapEntityChangedEventArgs>();
            lock (_sync)
            {
                Authenticate(context);
                var scene = FindScene(id);
                CheckToken(scene.ConcurrencyToken, concurrencyCheckToken, "scene " + id);

                var subtree = Descendants(scene.Id).Prepend(scene).ToList();
                var ids = subtree.Select(s => s.Id).ToHashSet();
                _scenes.RemoveAll(s => ids.Contains(s.Id));
                _sceneImages.RemoveAll(i => ids.Contains(i.SceneId));
                _sceneNodes.RemoveAll(n => ids.Contains(n.SceneId));
                changes.AddRange(subtree.Select(s => MapChange(EntityChange.Deleted, s, context)));
            }

            PublishMapChanges(changes);
        }

        internal void SetHomeScene(RequestContext context, int id)
        {
            var changes = new List<MapEntityChangedEventArgs>();
            lock (_sync)
            {
                Authenticate(context);
                var scene = FindScene(id);
                if (!scene.IsHome)
                {
                    scene.IsHome = true;
                    scene.ConcurrencyToken = NextConcurrencyToken();
                    changes.Add(MapChange(EntityChange.Updated, scene, context));
                }

                ClearOtherHomes(scene, changes, context);
            }

            PublishMapChanges(changes);
        }

        internal SceneImageQueryResult QuerySceneImages(RequestContext context, int? sceneId)
        {
            lock (_sync)
            {
                Authenticate(context);
                return new SceneImageQueryResult { SceneImages = _sceneImages.Where(i => i.SceneId == sceneId).Select(Copy).ToList() };
            }
        }

        /// <summary>
        /// Adds the image of a new scene (a token in the body is ignored).
        /// </summary>
        internal SceneImageInfo CreateSceneImage(RequestContext context, SceneImageInfo body)
        {
            return ChangeEntity(context, () =>
            {
                ValidateImage(body);
                FindScene(body.SceneId);
                return (AddImage(body), EntityChange.Created);
            });
        }

        /// <summary>
        /// Replaces the image of a scene, or adds it when the scene has none. A token given for an
        /// existing image must be the current one.
        /// </summary>
        internal SceneImageInfo UpdateSceneImage(RequestContext context, int sceneId, SceneImageInfo body)
        {
            return ChangeEntity(context, () =>
            {
                ValidateImage(body);
                FindScene(sceneId);
                if (body.SceneId != sceneId)
                {
                    throw new StoreException(HttpStatusCode.BadRequest, "Scene id of the image does not match");
                }

                var existing = _sceneImages.FirstOrDefault(i => i.SceneId == sceneId);
                if (existing == null)
                {
                    return (AddImage(body), EntityChange.Created);
                }

                if (body.ConcurrencyToken != null)
                {
                    CheckToken(existing.ConcurrencyToken, body.ConcurrencyToken, "image of scene " + sceneId);
                }

                existing.ContentType = body.ContentType;
                existing.FileName = body.FileName;
                existing.Image = (byte[])body.Image.Clone();
                existing.ConcurrencyToken = NextConcurrencyToken();
                return (existing, EntityChange.Updated);
            });
        }

        internal SceneNodeQueryResult QuerySceneNodes(RequestContext context, int? sceneId)
        {
            lock (_sync)
            {
                Authenticate(context);
                return new SceneNodeQueryResult
                {
                    SceneNodes = _sceneNodes.Where(n => sceneId == null || n.SceneId == sceneId).Select(Copy).ToList()
                };
            }
        }

        internal SceneNodeInfo CreateSceneNode(RequestContext context, SceneNodeInfo body)
        {
            return ChangeEntity(context, () =>
            {
                ValidateNode(body);
                var node = Copy(body);
                node.Id = ++_nextSceneNodeId;
                node.ConcurrencyToken = NextConcurrencyToken();
                _sceneNodes.Add(node);
                return (node, EntityChange.Created);
            });
        }

        internal SceneNodeInfo UpdateSceneNode(RequestContext context, int id, SceneNodeInfo body)
        {
            return ChangeEntity(context, () =>
            {
                var node = FindSceneNode(id);
                CheckToken(node.ConcurrencyToken, body?.ConcurrencyToken, "scene node " + id);
                ValidateNode(body);
                var updated = Copy(body);
                updated.Id = id;
                updated.ConcurrencyToken = NextConcurrencyToken();
                _sceneNodes[_sceneNodes.IndexOf(node)] = updated;
                return (updated, EntityChange.Updated);
            });
        }

        internal void DeleteSceneNode(RequestContext context, int id)
        {
            ChangeEntity(context, () =>
            {
                var node = FindSceneNode(id);
                _sceneNodes.Remove(node);
                return (node, EntityChange.Deleted);
            });
        }

        private void InitializeMaps(Seed seed)
        {
            foreach (var s in seed.Scenes ?? new List<SeedScene>())
            {
                var scene = Copy<SceneInfo>(s);
                scene.ConcurrencyToken = NextConcurrencyToken();
                _scenes.Add(scene);
                if (s.Image != null)
                {
                    AddImage(new SceneImageInfo { SceneId = s.Id, ContentType = "image/png", FileName = s.FileName, Image = s.Image });
                }
            }

            foreach (var n in seed.SceneNodes ?? new List<SceneNodeInfo>())
            {
                n.ConcurrencyToken = NextConcurrencyToken();
                _sceneNodes.Add(n);
            }

            _nextSceneId = _scenes.Select(s => s.Id).DefaultIfEmpty().Max();
            _nextSceneNodeId = _sceneNodes.Select(n => n.Id).DefaultIfEmpty().Max();
        }

        private SceneInfo FindScene(int id)
        {
            return _scenes.FirstOrDefault(s => s.Id == id)
                ?? throw new StoreException(HttpStatusCode.NotFound, $"Scene {id} not found");
        }

        private SceneNodeInfo FindSceneNode(int id)
        {
            return _sceneNodes.FirstOrDefault(n => n.Id == id)
                ?? throw new StoreException(HttpStatusCode.NotFound, $"Scene node {id} not found");
        }

        private IEnumerable<SceneInfo> Descendants(int sceneId)
        {
            foreach (var child in _scenes.Where(s => s.ParentSceneId == sceneId).ToList())
            {
                yield return child;
                foreach (var descendant in Descendants(child.Id))
                {
                    yield return descendant;
                }
            }
        }

        /// <summary>
        /// A copy for the caller, with HasInvisibleChilds computed for the caller's divisions.
        /// </summary>
        private SceneInfo ToResponse(SeedUser user, SceneInfo scene)
        {
            var copy = Copy(scene);
            copy.HasInvisibleChilds = Descendants(scene.Id).Any(d => !IsGranted(user, d.DivisionId));
            return copy;
        }

        private void ValidateScene(SceneInfo body, SceneInfo existing)
        {
            if (body == null || string.IsNullOrWhiteSpace(body.Name))
            {
                throw new StoreException(HttpStatusCode.BadRequest, "A scene needs a name");
            }

            if (!_divisions.Any(d => string.Equals(d.DivisionId, body.DivisionId, StringComparison.OrdinalIgnoreCase)))
            {
                throw new StoreException(HttpStatusCode.BadRequest, $"Unknown division '{body.DivisionId}'");
            }

            if (body.ParentSceneId.HasValue)
            {
                FindSceneAsParent(body.ParentSceneId.Value);
                if (existing != null && (body.ParentSceneId == existing.Id || Descendants(existing.Id).Any(d => d.Id == body.ParentSceneId)))
                {
                    throw new StoreException(HttpStatusCode.BadRequest, "A scene cannot be moved below itself");
                }
            }
        }

        private void FindSceneAsParent(int id)
        {
            if (_scenes.All(s => s.Id != id))
            {
                throw new StoreException(HttpStatusCode.BadRequest, $"Parent scene {id} not found");
            }
        }

        private static void ValidateImage(SceneImageInfo body)
        {
            if (body?.Image == null || body.Image.Length == 0)
            {
                throw new StoreException(HttpStatusCode.BadRequest, "An image needs content");
            }
        }

        private void ValidateNode(SceneNodeInfo body)
        {
            if (body == null || string.IsNullOrEmpty(body.ModuleId) || string.IsNullOrEmpty(body.ModuleNodeId))
            {
                throw new StoreException(HttpStatusCode.BadRequest, "A scene node needs a module and a module node id");
            }

            FindScene(body.SceneId);
        }

        private SceneImageInfo AddImage(SceneImageInfo body)
        {
            var image = new SceneImageInfo
            {
                SceneId = body.SceneId,
                ContentType = body.ContentType,
                FileName = body.FileName,
                Image = (byte[])body.Image.Clone(),
                ConcurrencyToken = NextConcurrencyToken()
            };
            _sceneImages.Add(image);
            return image;
        }

        /// <summary>
        /// Keeps home the only home scene; every other scene that loses the flag gets a new token.
        /// </summary>
        private void ClearOtherHomes(SceneInfo home, List<MapEntityChangedEventArgs> changes, RequestContext context)
        {
            foreach (var scene in _scenes.Where(s => s.IsHome && s != home))
            {
                scene.IsHome = false;
                scene.ConcurrencyToken = NextConcurrencyToken();
                changes.Add(MapChange(EntityChange.Updated, scene, context));
            }
        }

        private static void CheckToken(byte[] current, byte[] given, string what)
        {
            if (!SameToken(current, given))
            {
                throw new StoreException(HttpStatusCode.Conflict, $"The {what} was changed by someone else");
            }
        }

        /// <summary>
        /// Makes one change to a scene, scene image or scene node under the lock and tells the
        /// subscribers; returns a copy of the entity as changed (for a new scene, which has no
        /// children, that is also ToResponse's answer).
        /// </summary>
        private T ChangeEntity<T>(RequestContext context, Func<(T Entity, EntityChange Action)> change)
        {
            MapEntityChangedEventArgs changed;
            T result;
            lock (_sync)
            {
                Authenticate(context);
                var (entity, action) = change();
                changed = MapChange(action, entity, context);
                result = Copy(entity);
            }

            PublishMapChanges(new[] { changed });
            return result;
        }

        private static MapEntityChangedEventArgs MapChange(EntityChange action, object entity, RequestContext context)
        {
            var copy = JsonConvert.DeserializeObject(JsonConvert.SerializeObject(entity), entity.GetType());
            return new MapEntityChangedEventArgs(action, copy, context.AccessToken);
        }

        private void PublishMapChanges(IEnumerable<MapEntityChangedEventArgs> changes)
        {
            foreach (var change in changes)
            {
                MapEntityChanged?.Invoke(this, change);
            }
        }
    }
}
