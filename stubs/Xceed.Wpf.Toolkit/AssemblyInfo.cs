/*
 * Part of the stand-in for the Xceed WPF toolkit: tells WPF that the default style of its
 * PropertyGrid is in Themes/Generic.xaml.
 */
using System.Windows;

[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
