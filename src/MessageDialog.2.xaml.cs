/*
 * A message window that adds a localized string dictionary for non-English cultures and can be
 * dragged by moving the mouse with the left button held over gView or the top area. Window_Loaded
 * applies the WindowStyle resource, and the close button closes whichever window hosts the clicked
 * element.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows;
using System.Windows.Input;

namespace SetupLib
{
    using System.Windows;

    /// <summary>
    /// MessageDialog 的交互逻辑
    /// </summary>
    public partial class MessageDialog : Window
    {
        public delegate void PositiveButtonClicked();
        public PositiveButtonClicked OnPositiveButtonClicked;

        public MessageDialog()
        {
            InitializeComponent();
            LoadLanguageResource();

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
            this.SetValue(StyleProperty, TryFindResource("WindowStyle"));
        }

        private void LoadLanguageResource()
        {
            CultureInfo systemLan = CultureInfo.CurrentCulture;
            SetupInstaller.Log("current culture: " + systemLan.TwoLetterISOLanguageName);
            // English keeps the window's built-in strings. Other cultures merge the dictionary at
            // the base path plus LanguageHelper.GetLanguage's result plus "strings.xaml".
            if (string.Equals("en", systemLan.TwoLetterISOLanguageName, StringComparison.CurrentCultureIgnoreCase))
            {
                return;
            }

            string path = "/SetupLib;component/Resources/strings/";
            Collection<ResourceDictionary> mergedDictionaries = this.Resources.MergedDictionaries;
            try
            {
                path += LanguageHelper.GetLanguage(systemLan);
                path += "strings.xaml";
                mergedDictionaries.Add(new ResourceDictionary() { Source = new Uri(path, UriKind.Relative) });
            }
            catch (Exception ex)
            {
                SetupInstaller.Log("exception: " + ex.GetType()?.Name + ", " + ex.Message);
            }
        }

        private void uTopArea_MouseMove(object sender, MouseEventArgs e)
        {
            // Senders that are not dependency objects are ignored.
            DependencyObject dependencyObject = sender as DependencyObject;
            if (dependencyObject == null)
            {
                return;
            }

            Window window = Window.GetWindow(dependencyObject);
            if (Mouse.LeftButton == MouseButtonState.Pressed)
            {
                window.DragMove();
            }
        }

        private void btnCloseWindow_Click(object sender, RoutedEventArgs e)
        {
            DependencyObject dependencyObject = sender as DependencyObject;
            if (dependencyObject != null)
            {
                // get window
                Window window = Window.GetWindow(dependencyObject);
                window.Close();
            }
        }
    }
}
