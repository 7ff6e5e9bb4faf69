/*
 * Issue 4 (scenes), through the paths that load no WPF. SceneListViewModel needs a WpfContext
 * (a Dispatcher) and SceneViewModel WPF images, so their jobs (GetScenesByDeviceIds,
 * OnMapChangeAsync marking the list stale) cannot run here; the rules beneath them are tested:
 * the history as SelectSceneById drives it and the scene dialogs' refusal of a blank name or a
 * missing image.
 */
using Ixdalin.MapView.Core.Authorization;
using Ixdalin.MapView.Core.Desktop.ViewModels;
using Ixdalin.MapView.Core.Desktop.ViewModels.MatrixViewModels;
using Xunit;

namespace Ixdalin.MapView.Tests
{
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

            // removing a scene visited before the current one keeps the position on the current one
            history.RemoveEntry(1);
            Assert.Equal(2, history.NavigateBack());

            history.Reset();
            Assert.False(history.CanNavigateBack || history.CanNavigateForward);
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
