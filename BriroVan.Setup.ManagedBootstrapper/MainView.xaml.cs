/*
 * Code-behind for the installer window; once it is loaded, keyboard focus moves to its first
 * focusable control.
 */
#nullable disable
using System.Windows;
using System.Windows.Input;
namespace BriroVan.Setup.ManagedBootstrapper
{
    /// <summary>
    /// Interaction logic for MainView.xaml
    /// </summary>
    public partial class MainView : Window
    {
        public MainView()
        {
            InitializeComponent();
            // Waits for Loaded so the XAML controls exist before focus moves; Next picks the first
            // one in tab order.
            Loaded += (sender, e) =>
            {
                MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            };
        }
    }
}
