/*
 * Immutable pairing of a scene id with its name; a null name is rejected at construction.
 */
using System;

namespace Ixdalin.MapView.Core.Desktop.Models
{
    public class SceneDescriptor
    {
        public SceneDescriptor(int id, string name)
        {
            Id = id;
            Name = name ?? throw new ArgumentNullException(nameof(name));
        }

        public int Id { get; }
        public string Name { get; }
    }
}
