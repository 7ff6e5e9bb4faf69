/*
 * Parameterless callbacks for when an event is added and when the events are cleared.
 */
namespace Ixdalin.MapView.Core.Desktop.ViewModels;

public delegate void EventAddedDelegate();

public delegate void EventsClearedDelegate();
