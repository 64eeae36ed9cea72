using System;
using Microsoft.VisualBasic.ApplicationServices;

namespace Telnedex.GUI.Apps.TelnedexUpdater
{
    /// <summary>
    /// Keeps one updater running: a second launch hands over to the running one, which brings
    /// its window forward, and then ends.
    /// </summary>
    class SingleInstanceManager : WindowsFormsApplicationBase
    {
        App app;

        SingleInstanceManager()
        {
            IsSingleInstance = true;
        }

        [STAThread]
        static void Main(string[] args)
        {
            new SingleInstanceManager().Run(args);
        }

        protected override bool OnStartup(StartupEventArgs eventArgs)
        {
            app = new App();
            app.Run();
            app.CleanUp();
            return false;
        }

        protected override void OnStartupNextInstance(StartupNextInstanceEventArgs eventArgs)
        {
            // The running app's window belongs to its dispatcher's thread.
            app.Dispatcher.Invoke(new Action(app.Reactivate));
        }
    }
}
