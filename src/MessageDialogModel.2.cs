/*
 * Backs the message dialog: its text properties read and write straight through to the
 * DialogParameter passed in, and its commands act on the MessageDialog handed in as the command
 * parameter. The positive command first handles an ExitApp dialog by asking the service over the
 * pipe to end the running product process. It then runs the dialog's positive callback and closes
 * the dialog. Each button's visibility follows from whether its text is null.
 */
using SetupLib.Mvvm;
using SetupLib.Pipes;
using SetupLib.Tools;
using System;
using System.Windows.Input;

namespace SetupLib
{
    public class MessageDialogModel : BaseCommand
    {
        /// <summary>
        /// Shared with whoever built the parameter; the setters below write into its fields by ref,
        /// so changes show through that object too.
        /// </summary>
        private readonly DialogParameter Parameter;

        public MessageDialogModel(DialogParameter parameter)
        {
            this.Parameter = parameter;
        }

        /// <summary>
        /// A null text hides the button; an empty string still shows it.
        /// </summary>
        public bool PropIsShowPositiveBtn
        {
            get
            {
                return PropPositiveBtnText != null;
            }
        }

        public bool PropIsShowNegativeBtn
        {
            get
            {
                return PropNegativeBtnText != null;
            }
        }

        public string PropTitle
        {
            get
            {
                return this.Parameter.Title;
            }
            set
            {
                // SetProperty compares with object.Equals and raises PropertyChanged for PropTitle
                // only when the value differs.
                SetProperty<string>(ref this.Parameter.Title, value, "PropTitle");
            }
        }

        public string PropMessage
        {
            get
            {
                return this.Parameter.Message;
            }
            set
            {
                SetProperty<string>(ref this.Parameter.Message, value, "PropMessage");
            }
        }

        public string PropPositiveBtnText
        {
            get
            {
                return this.Parameter.PositiveBtnText;
            }
            set
            {
                SetProperty<string>(ref this.Parameter.PositiveBtnText, value, "PropPositiveBtnText");
            }
        }

        public string PropNegativeBtnText
        {
            get
            {
                return this.Parameter.NegativeBtnText;
            }
            set
            {
                SetProperty<string>(ref this.Parameter.NegativeBtnText, value, "PropNegativeBtnText");
            }
        }

        private void CloseExecute(MessageDialog dialog)
        {
            dialog?.Close();
        }

        /// <summary>
        /// Each read builds a new command. BaseCommand.CanExecute(object) serves as the predicate,
        /// so the command is always executable. The bound command parameter must be the
        /// MessageDialog to close.
        /// </summary>
        public ICommand CmmdClose
        {
            get
            {
                return new RelayCommand<MessageDialog>(CloseExecute, CanExecute);
            }
        }

        private void ClickPositiveBtnExecute(MessageDialog dialog)
        {
            SetupInstaller.Log("close process Identity and continue");
            // Only the ExitApp dialog tries to end the running product; other types go straight to
            // the callback and the close.
            if (this.Parameter.Type == DialogParameter.DialogType.ExitApp)
            {
                try
                {
                    // The process is looked up by product name. The kill request is not waited on,
                    // and any exception is logged and swallowed so the callback below still runs.
                    if (Processor.IsUidRunning(Product.ProductInfo.ProductName))
                    {
                        SetupInstaller.Log("try kill process " + Product.ProductInfo.ProductName);
                        PipeHelper.KillProcess(Product.ProductInfo.ProductName);
                    }
                }
                catch (Exception e)
                {
                    SetupInstaller.Log("kill process error, " + e?.Message);
                }
            }
            // The callback runs before Close, so the dialog's Closed handlers fire only after the
            // callback returns.
            dialog.OnPositiveButtonClicked?.Invoke();
            dialog?.Close();
        }

        public ICommand CmmdClickPositiveBtn
        {
            get
            {
                return new RelayCommand<MessageDialog>(ClickPositiveBtnExecute, CanExecute);
            }
        }
    }
}
