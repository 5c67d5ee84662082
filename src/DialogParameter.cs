/*
 * Plain data describing a dialog: its kind, title, message and both button texts.
 */
namespace SetupLib
{
    public class DialogParameter
    {
        public enum DialogType
        {
            ExitApp,
            Common
        }

        public DialogType Type;
        public string Title;
        public string Message;
        public string PositiveBtnText;
        public string NegativeBtnText;
    }
}
