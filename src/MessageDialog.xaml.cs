/*
 * Code-behind for the confirmation dialog: it drags by its gView element, applies the WindowStyle
 * resource on load, and exposes OnPositiveButtonClicked, a public delegate field that
 * MessageDialogModel invokes before closing the dialog.
 */
using System.Windows;
using System.Windows.Input;

namespace SetupLib
{
    /// <summary>
    /// MessageDialog.xaml 的交互逻辑
    /// </summary>
    public partial class MessageDialog : Window
    {
        public delegate void PositiveButtonClicked();

        public PositiveButtonClicked OnPositiveButtonClicked;

        public MessageDialog()
        {
            InitializeComponent();
            gView.MouseMove += (sender, e) =>
            {
                if (Mouse.LeftButton == MouseButtonState.Pressed)
                {
                    DragMove();
                }
            };
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            SetValue(StyleProperty, TryFindResource("WindowStyle"));
        }
    }
}
