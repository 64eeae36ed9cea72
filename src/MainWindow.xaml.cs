/*
 * Provides a single main window: the static constructor creates it once, the first time the type
 * is used, and Instance hands it out, while the private constructor keeps other code from making
 * more.
 */
using System.Windows;
using System.Windows.Controls;

using Microsoft.Win32;
using System.Windows.Threading;
using System.Xml.Serialization;

using Telnedex.GUI.Apps.TelnedexUpdater;
using Telnedex.GUI.Apps.TelnedexUpdater.GlobalResources;
using Telnedex.GUI.Apps.TelnedexUpdater.Model.TelnedexInterop;
using Telnedex.GUI.Apps.TelnedexUpdater.Model.ServerInteraction;
using Telnedex.GUI.Apps.TelnedexUpdater.Commands;
using Telnedex.GUI.Apps.TelnedexUpdater.Model.Update;
using Telnedex.GUI.Apps.TelnedexUpdater.Model.Reminder;

namespace Telnedex.GUI.Apps.TelnedexUpdater
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {

        public static MainWindow Instance { get; private set; }

        static MainWindow()
        {
            Instance = new MainWindow();
        }

        MainWindow()
        {
            // Builds the controls declared in the XAML before anything touches them.
            InitializeComponent();
        }


    }
}
