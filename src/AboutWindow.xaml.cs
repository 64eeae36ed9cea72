using System.Reflection;
using System.Windows;

namespace Telnedex.GUI.Apps.TelnedexUpdater
{
    /// <summary>
    /// About box, bound to the MainViewModel. Its button is the cancel button, which closes the
    /// dialog.
    /// </summary>
    public partial class AboutWindow : Window
    {
        public AboutWindow()
        {
            InitializeComponent();
            Title = string.Format(GlobalResources.Resources.AboutWindowTitle, Assembly.GetExecutingAssembly().GetCustomAttribute<AssemblyProductAttribute>().Product);
        }
    }
}
