namespace PrinoTia {
    using System.Windows;
    using System.Xml.Serialization;
    using AbCommons;
    using AbGui;
    using AbGui.Util;
    using AbGui.ViewModels;
    using AbGui.Views;
    using LordaNia.ViewModels;
    using LordaNia.Views.Controls;

    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application {}
}
