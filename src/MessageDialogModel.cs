/*
 * View model behind MessageDialog. It exposes the title, message and button texts of a
 * DialogParameter as bindable properties, and offers commands that take the dialog as their
 * parameter. For an ExitApp dialog, the positive command first ends matching processes named
 * Identity. It then invokes the dialog's callback and closes the dialog, so the owner's Closed
 * handler always sees the callback's effects.
 */
using System.Windows;
using System.Windows.Input;
using SetupLib.Mvvm;

namespace SetupLib
{
    public class MessageDialogModel : BaseCommand
    {
        private readonly DialogParameter Parameter;

        public MessageDialogModel(DialogParameter parameter)
        {
            this.Parameter = parameter;
        }

        /// <summary>
        /// A button shows only when its text is non-null; an empty string still shows an empty
        /// button.
        /// </summary>
        public bool PropIsShowPositiveBtn => PropPositiveBtnText != null;

        public bool PropIsShowNegativeBtn => PropNegativeBtnText != null;

        public string PropTitle
        {

            get { return Parameter.Title; }
            // SetProperty writes by ref into the DialogParameter object given to the constructor,
            // so the change is visible to anyone else holding that object.
            set { SetProperty(ref Parameter.Title, value); }
        }

        public string PropMessage
        {

            get { return Parameter.Message; }
            set { SetProperty(ref Parameter.Message, value); }
        }

        public string PropPositiveBtnText
        {

            get { return Parameter.PositiveBtnText; }
            set { SetProperty(ref Parameter.PositiveBtnText, value); }
        }

        public string PropNegativeBtnText
        {

            get { return Parameter.NegativeBtnText; }
            set { SetProperty(ref Parameter.NegativeBtnText, value); }
        }

        private void CloseExecute(MessageDialog dialog)
        {
            dialog?.Close();
        }

        public ICommand CmmdClose => new RelayCommand<MessageDialog>(CloseExecute, CanExecute);

        private void ClickPositiveBtnExecute(MessageDialog dialog)
        {
            if (Parameter.Type == DialogParameter.DialogType.ExitApp)
            {
                // Matches the process name without its ".exe" extension.
                var processes = System.Diagnostics.Process.GetProcessesByName("Identity");
                if (processes != null && processes.Length > 0)
                {
                    foreach (var process in processes)
                    {
                        // Only an Identity process whose main window title is "Identity", or one
                        // with no title and no main window handle, is ended; other processes with
                        // that name keep running.
                        if (process.MainWindowTitle == "Identity" || (string.IsNullOrWhiteSpace(process.MainWindowTitle) && process.MainWindowHandle == System.IntPtr.Zero))
                        {
                            process.CloseMainWindow();
                            // Kill follows CloseMainWindow at once without waiting, so the process
                            // gets no time to shut down on its own. Kill throws when the process
                            // has already ended or may not be ended; the callback and Close still
                            // run.
                            try
                            {
                                process.Kill();
                            }
                            catch (System.Exception)
                            {
                            }
                        }
                        // Every Process object is disposed, whether it was ended or not.
                        process.Dispose();
                    }
                }
            }

            // With a null dialog both this call and Close do nothing, though any process ending
            // above has already happened.
            dialog?.OnPositiveButtonClicked?.Invoke();

            dialog?.Close();
        }

        public ICommand CmmdClickPositiveBtn => new RelayCommand<MessageDialog>(ClickPositiveBtnExecute, CanExecute);
    }
}
