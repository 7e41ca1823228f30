using System.Windows;

// The default styles of PlainTextEditor, WatermarkPlainTextEditor and ImageComboBox are in Themes/Generic.xaml.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
