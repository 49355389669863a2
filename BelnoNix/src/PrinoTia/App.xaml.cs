namespace PrinoTia {
    using System.Windows;
    using System.Xml.Serialization;
    using AbCommons;
    using AbGui;
    using AbGui.Util;
    using LordaNia.ViewModels;

    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application {}
}
