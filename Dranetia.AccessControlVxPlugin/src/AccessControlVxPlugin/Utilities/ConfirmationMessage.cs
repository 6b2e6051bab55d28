/*
 * Shows modal confirmation dialogs through the shared dialog view model. One overload offers a
 * single default button with no text or command, and the other offers Yes, which runs the supplied
 * command, and No. Each call blocks in ShowDialog until the dialog closes.
 */
using Dranetia.Phoenix.Common.Dialogs;
using System.Windows.Input;

namespace Dranetia.AccessControlVxPlugin.Utilities
{
    internal class ConfirmationMessage
    {
        public static void Show(string title, string message)
        {
            // Null text and a null command are handed to the single default button.
            var dialogViewModel = new ConfirmationDialogViewModel(title, message, new DialogButtonModel[] { new DialogButtonDefault(null, null) });
            var dialog = new ConfirmationDialog(dialogViewModel);
            dialog.ShowDialog();
        }

        public static void Show(string title, string message, ICommand yesCommand)
        {
            // Only the Yes button carries a command; No is given none.
            var buttons = new DialogButtonModel[]
            {
                new DialogButtonDefault(Constants.DialogButtonDefaultYesText, yesCommand),
                new DialogButtonCancel(Constants.DialogButtonNoText, null)                
            };

            var dialogViewModel = new ConfirmationDialogViewModel(title, message, buttons);                
            var dialog = new ConfirmationDialog(dialogViewModel);
            dialog.ShowDialog();
        }
    }
}
