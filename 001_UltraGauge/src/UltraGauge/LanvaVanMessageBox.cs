/*
 * Shows the program's notices and questions with Windows Forms and returns the answer as the
 * program's own result enum. The shorter Show overloads fill in an empty caption and an OK button,
 * then call the three-argument overload, which uses the standard message box. The check-box
 * overload builds its own modal form instead. Every path turns the Windows Forms DialogResult into
 * MessageBoxResult through ToResult.
 */
using System.Windows.Forms;

namespace UltraGauge
{
    /// <summary>
    /// The program's message box. The form with a check box lets the user stop the question
    /// from being asked again.
    /// </summary>
    public static class LanvaVanMessageBox
    {
        public enum MessageBoxButton
        {
            OK,
            YesNo
        }

        public enum MessageBoxResult
        {
            None,
            OK,
            Yes,
            No
        }

        public static MessageBoxResult Show(string message)
        {
            return Show(message, string.Empty, MessageBoxButton.OK);
        }

        public static MessageBoxResult Show(string message, string caption)
        {
            return Show(message, caption, MessageBoxButton.OK);
        }

        public static MessageBoxResult Show(string message, string caption, MessageBoxButton buttons)
        {
            MessageBoxButtons formsButtons = buttons == MessageBoxButton.YesNo ? MessageBoxButtons.YesNo : MessageBoxButtons.OK;
            return ToResult(System.Windows.Forms.MessageBox.Show(message, caption, formsButtons));
        }

        public static MessageBoxResult Show(string message, string caption, MessageBoxButton buttons, bool showCheck, out bool dontAskAgain)
        {
            // Without the check box the plain message box is enough, and the out value must still
            // be set, so it is false.
            if (!showCheck)
            {
                dontAskAgain = false;
                return Show(message, caption, buttons);
            }

            // Disposing the form also disposes its controls, so the check box is read before the
            // using block ends.
            using (Form form = new Form())
            {
                form.Text = caption;
                form.FormBorderStyle = FormBorderStyle.FixedDialog;
                form.StartPosition = FormStartPosition.CenterScreen;
                form.MinimizeBox = false;
                form.MaximizeBox = false;
                form.ShowInTaskbar = false;
                form.AutoSize = true;
                // With auto-sizing the form fits the panel, and the panel grows with the message
                // and buttons.
                form.AutoSizeMode = AutoSizeMode.GrowAndShrink;

                FlowLayoutPanel panel = new FlowLayoutPanel();
                panel.FlowDirection = FlowDirection.TopDown;
                panel.AutoSize = true;
                panel.Padding = new Padding(10);
                form.Controls.Add(panel);

                Label label = new Label();
                label.Text = message;
                label.AutoSize = true;
                // A height of 0 leaves the height open, so long messages wrap at 400 pixels and
                // grow downwards.
                label.MaximumSize = new System.Drawing.Size(400, 0);
                panel.Controls.Add(label);

                CheckBox checkBox = new CheckBox();
                checkBox.Text = "Don't ask again";
                checkBox.AutoSize = true;
                panel.Controls.Add(checkBox);

                FlowLayoutPanel buttonPanel = new FlowLayoutPanel();
                buttonPanel.AutoSize = true;
                panel.Controls.Add(buttonPanel);
                if (buttons == MessageBoxButton.YesNo)
                {
                    AddButton(buttonPanel, "Yes", DialogResult.Yes);
                    AddButton(buttonPanel, "No", DialogResult.No);
                }
                else
                {
                    AddButton(buttonPanel, "OK", DialogResult.OK);
                }

                DialogResult result = form.ShowDialog();
                // The check box is read however the dialog closed, including through the title
                // bar's close button.
                dontAskAgain = checkBox.Checked;
                return ToResult(result);
            }
        }

        private static void AddButton(FlowLayoutPanel buttonPanel, string text, DialogResult result)
        {
            Button button = new Button();
            button.Text = text;
            // A button with a DialogResult closes the modal form when clicked, and ShowDialog
            // returns that value.
            button.DialogResult = result;
            buttonPanel.Controls.Add(button);
        }

        private static MessageBoxResult ToResult(DialogResult result)
        {
            switch (result)
            {
                case DialogResult.OK:
                    return MessageBoxResult.OK;
                case DialogResult.Yes:
                    return MessageBoxResult.Yes;
                case DialogResult.No:
                    return MessageBoxResult.No;
                // Closing the custom form from its title bar gives DialogResult.Cancel, which ends
                // up here as None.
                default:
                    return MessageBoxResult.None;
            }
        }
    }
}
