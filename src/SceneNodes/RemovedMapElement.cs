/*
 * Placeholder MapElement with a fixed id "(removed)", fixed names and type texts, and the category
 * value 99999. When no visual is given it uses one shared default: a red question-circle icon at
 * size 100 labelled "(removed)", built once in the static constructor. Null commands are allowed
 * because the base class replaces them with an empty array.
 */
#nullable enable

using System.Windows.Media;
using Ixdalin.MapView.Client.Models;
using Ixdalin.MapView.Core.Commands;
using Ixdalin.MapView.Core.Desktop.Constants;
using Ixdalin.MapView.Core.SceneNodes;
using FontAwesome.WPF;

namespace Ixdalin.MapView.Core.Desktop.SceneNodes
{
    internal sealed class RemovedMapElement : MapElement
    {
        private static readonly SceneNodeVisual _defaultVisual;

        static RemovedMapElement()
        {
            var imageSource = ImageAwesome.CreateImageSource(FontAwesomeIcon.QuestionCircle, Brushes.Red, 100d);
            _defaultVisual = new SceneNodeVisual("(removed)", "(removed node)", "(removed node type)", new IconSet(imageSource));
        }

        public RemovedMapElement(string moduleId,
                                 string? description = null,
                                 CommandDescriptor[]? commands = null,
                                 SceneNodeVisual? visual = null,
                                 SceneNodeInfo? sceneNodeInfo = null)
            : base(SceneNodeConstants.RemovedSceneId,
                  null,
                  moduleId,
                  SceneNodeConstants.RemovedSceneName,
                  SceneNodeConstants.RemovedSceneTypeName,
                  SceneNodeConstants.RemovedSceneTypeName,
                  SceneNodeConstants.RemovedDeviceFamily,
                  description,
                  commands,
                  (SceneNodeCategory)99999,
                  visual ?? _defaultVisual,
                  sceneNodeInfo)
        {
        }
    }
}
