/*
 * A WPF window that acts as an IOutput and also as the close and cancel control while a /ui
 * command runs. Every UI change goes through the window's dispatcher. Whether CloseButton is
 * enabled decides if the window may close and if the stored after-close action runs.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using Oblatix.CyveTor.Mtc.Outputs;

namespace Oblatix.CyveTor.Mtc
{
    public partial class OutputWindow : IOutput
    {
        private List<string> _buffer;
        private Action _actionAfterClose;
        private Action _actionOnCancel;

        public OutputWindow()
        {
            InitializeComponent();
            SetConsoleMode(false);
        }

        public void SetTitle(string title)
        {
            Title = string.IsNullOrEmpty(title) ? "CyveTor" : $"{title} - CyveTor";
        }

        private void Write(string value)
        {
            if (string.IsNullOrEmpty(value))
                return;

            InvokeUi(() =>
            {
                // Each write replaces the whole text, so only the latest line or flushed buffer
                // stays visible.
                OutputTextBox.Text = value;
            });
        }

        public void Close(Action actionAfterClose)
        {
            _actionAfterClose = actionAfterClose;

            InvokeUi(() =>
            {
                CancelButton.Visibility = Visibility.Collapsed;
                CloseButton.IsEnabled = true;
                // CloseButton was enabled just before this, so OnClosing lets the close go ahead
                // and runs the stored action.
                Close();
            });
        }

        public void AllowClose(Action actionAfterClose)
        {
            _actionAfterClose = actionAfterClose;

            InvokeUi(() =>
            {
                CancelButton.Visibility = Visibility.Collapsed;
                CloseButton.IsEnabled = true;
                CloseButton.Visibility = Visibility.Visible;
            });
        }

        public void SetCancellationAction(Action action)
        {
            if (action == null)
                return;

            InvokeUi(() =>
            {
                CancelButton.IsEnabled = true;
            });
            _actionOnCancel = action;
        }

        private void CloseButton_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void CancelButton_OnClick(object sender, RoutedEventArgs e)
        {
            // The button is disabled first, so a second click cannot signal cancellation again.
            CancelButton.IsEnabled = false;
            _actionOnCancel?.Invoke();
        }

        private void InvokeUi(Action action)
        {
            // Invoke blocks the calling thread until the UI thread has run the action.
            Dispatcher.Invoke(action);
        }

        private void OutputWindow_OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (CloseButton.IsEnabled)
                _actionAfterClose?.Invoke();

            // While CloseButton is disabled, the close is cancelled and no after-close action
            // runs.
            e.Cancel = !CloseButton.IsEnabled;
        }

        public void WriteLine(string format, params object[] args)
        {
            // Without args the text is used verbatim, so braces in it are not parsed as format
            // items.
            var text = args.Length == 0 ? format : string.Format(format, args);
            if (_buffer != null)
                _buffer.Add(text);
            else
                Write(text);
        }

        public void StartBuffer()
        {
            _buffer = new List<string>();
        }

        public void FlushBuffer()
        {
            // The buffered lines become a single write, so they show together instead of
            // overwriting each other.
            Write(string.Join(Environment.NewLine, _buffer));
            _buffer = null;
        }

        public void SetConsoleMode(bool consoleMode)
        {
            InvokeUi(() =>
            {
                OutputTextBox.TextAlignment = consoleMode ? TextAlignment.Left : TextAlignment.Center;
                OutputTextBox.FontFamily = consoleMode ? new FontFamily("Consolas") : FontFamily;
                Height = consoleMode ? 300 : 150;
            });
        }
    }
}
