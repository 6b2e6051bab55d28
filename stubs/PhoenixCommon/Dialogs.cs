// Stand-in for the host program's UI library (Dranetia.Phoenix.Common): the confirmation dialog.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dranetia.Phoenix.Common.Dialogs
{
    /// <summary>
    /// A dialog button: its text and the command it runs, if any.
    /// </summary>
    public class DialogButtonModel
    {
        public DialogButtonModel(string text, ICommand command, bool isDefault, bool isCancel)
        {
            Text = text ?? "OK";
            Command = command;
            IsDefault = isDefault;
            IsCancel = isCancel;
        }

        public string Text { get; }
        public ICommand Command { get; }
        public bool IsDefault { get; }
        public bool IsCancel { get; }
    }

    /// <summary>
    /// The button that Enter presses.
    /// </summary>
    public class DialogButtonDefault : DialogButtonModel
    {
        public DialogButtonDefault(string text, ICommand command)
            : base(text, command, true, false)
        {
        }
    }

    /// <summary>
    /// The button that Escape presses.
    /// </summary>
    public class DialogButtonCancel : DialogButtonModel
    {
        public DialogButtonCancel(string text, ICommand command)
            : base(text, command, false, true)
        {
        }
    }

    /// <summary>
    /// The title, message and buttons of a confirmation dialog.
    /// </summary>
    public class ConfirmationDialogViewModel
    {
        public ConfirmationDialogViewModel(string title, string message, DialogButtonModel[] buttons)
        {
            Title = title;
            Message = message;
            Buttons = buttons;
        }

        public string Title { get; }
        public string Message { get; }
        public DialogButtonModel[] Buttons { get; }
    }

    /// <summary>
    /// Shows a message with buttons. A click runs the button's command and closes the dialog.
    /// </summary>
    public class ConfirmationDialog : Window
    {
        public ConfirmationDialog(ConfirmationDialogViewModel viewModel)
        {
            Title = viewModel.Title;
            SizeToContent = SizeToContent.WidthAndHeight;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            Owner = Application.Current?.MainWindow;

            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            foreach (DialogButtonModel model in viewModel.Buttons)
            {
                Button button = new Button { Content = model.Text, IsDefault = model.IsDefault, IsCancel = model.IsCancel, Margin = new Thickness(4) };
                button.Click += (sender, e) =>
                {
                    if (model.Command != null && model.Command.CanExecute(null))
                    {
                        model.Command.Execute(null);
                    }
                    Close();
                };
                buttons.Children.Add(button);
            }

            StackPanel content = new StackPanel { Margin = new Thickness(8) };
            content.Children.Add(new TextBlock { Text = viewModel.Message, Margin = new Thickness(4), TextWrapping = TextWrapping.Wrap });
            content.Children.Add(buttons);
            Content = content;
        }
    }
}
