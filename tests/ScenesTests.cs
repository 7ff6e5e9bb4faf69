/*
 * Issue 4 (scenes), through the paths that load no WPF. SceneListViewModel needs a WpfContext
 * (a Dispatcher) and SceneViewModel WPF images, so their jobs (GetScenesByDeviceIds,
 * OnMapChangeAsync marking the list stale) cannot run here; the rules beneath them are tested:
 * the history as SelectSceneById drives it, the stand-in's refusal of a stale concurrency token as
 * it reaches the policy, and the scene dialogs' refusal of a blank name or a missing image.
 */
using System;
using System.Threading.Tasks;
using Ixdalin.MapView.Client.Models;
using Ixdalin.MapView.Core.Authorization;
using Ixdalin.MapView.Core.Desktop.Authorization;
using Ixdalin.MapView.Core.Desktop.Policies;
using Ixdalin.MapView.Core.Desktop.Properties;
using Ixdalin.MapView.Core.Desktop.ViewModels;
using Ixdalin.MapView.Core.Desktop.ViewModels.MatrixViewModels;
using Ixdalin.MapView.Core.Policies;
using Xunit;

namespace Ixdalin.MapView.Tests
{
    [Collection("Session")]
    public class ScenesTests
    {
        [Fact]
        public void History_GoesBackAndForwardThroughVisitedScenes()
        {
            var history = new SceneHistory();
            var changes = 0;
            history.HistoryChangedEvent += () => changes++;
            // As SelectSceneById, NavigateToPreviousScene and NavigateToNextScene drive it.
            void Select(int id) => history.Append(id, "scene " + id, true);
            int Back()
            {
                var id = history.NavigateBack();
                history.Append(id, "scene " + id, false);
                return id;
            }

            Select(1);
            Select(2);
            Select(3);
            Select(3);
            Assert.False(history.CanNavigateForward);
            Assert.Equal(2, Back());
            Assert.Equal(1, Back());
            Assert.False(history.CanNavigateBack);
            Assert.Equal(2, history.NavigateForward());
            Assert.Equal(3, history.NavigateForward());
            Assert.True(changes >= 6);

            history.Reset();
            Assert.False(history.CanNavigateBack || history.CanNavigateForward);
        }

        [Fact]
        public async Task UpdateWithStaleToken_ReachesThePolicyAsConflict()
        {
            var session = await FrameSession.LogonAsync("admin");
            var client = session.MapViewClient;
            var exceptionPolicy = new RecordingExceptionPolicy();
            IMapViewPolicy policy = new MapViewPolicy(exceptionPolicy, Array.Empty<IAuthorizationPolicy>());
            var created = await client.Scenes.CreateAsync(client.Id,
                new SceneInfo { Name = "stale-" + Guid.NewGuid(), DivisionId = "Common" });
            var stale = await client.Scenes.GetAsync(created.Id);
            var fresh = await client.Scenes.GetAsync(created.Id);
            fresh.Description = "changed by the other operator";
            fresh = await client.Scenes.UpdateAsync(fresh.Id, client.Id, fresh);

            // As UpdateSceneAsync and SetNewParent report a failed update.
            try
            {
                stale.Description = "mine";
                await client.Scenes.UpdateAsync(stale.Id, client.Id, stale);
            }
            catch (Exception ex)
            {
                await policy.HandleAsync(ex, Resources.MsgErrorUpdatingScene);
            }

            var handled = Assert.Single(exceptionPolicy.Handled);
            Assert.True(exceptionPolicy.Rules.IsConcurrencyError(handled.Exception));
            Assert.False(exceptionPolicy.Rules.IsTransientError(handled.Exception));
            Assert.Equal("changed by the other operator", (await client.Scenes.GetAsync(created.Id)).Description);

            await client.Scenes.DeleteAsync(created.Id, client.Id, fresh.ConcurrencyToken);
            Session.End();
        }

        [Theory]
        [InlineData("Hall", "hall.png", true)]
        [InlineData(" ", "hall.png", false)]
        [InlineData("Hall", null, false)]
        public void SceneDialogs_RefuseBlankNameOrMissingImage(string name, string image, bool canSave)
        {
            var divisions = new[] { new Division("Common", "Common") };
            var create = new CreateSceneViewModel(divisions) { Name = name, ImagePath = image };
            Assert.Equal(canSave, create.CanSave);
            Assert.Equal(string.IsNullOrWhiteSpace(name), create[nameof(create.Name)] != null);

            var update = new UpdateSceneViewModel(divisions) { Name = name, SelectedDivision = divisions[0], AnyPropertyChanged = false };
            Assert.False(update.CanSave);
            update.IsHome = true;
            Assert.Equal(!string.IsNullOrWhiteSpace(name), update.CanSave);
        }
    }
}
