/*
 * Part of the stand-in for the MaterialDesignThemes.Wpf library: tells WPF that the default styles
 * of its controls are in Themes/Generic.xaml.
 */
using System.Windows;

[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
