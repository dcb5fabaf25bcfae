using System;
using System.Windows;
using mmUI.Managers;

namespace mmUI.Windows
{
    /// <summary>
    /// Code behind for the LoginWindow user control.
    /// It shows up when the user needs to log in.
    /// </summary>
    public partial class LoginWindow {
        /// <summary>
        /// Stays false until the window closes without a successful login; the closed handler sets
        /// it.
        /// </summary>
        private bool _mCanceled;
        /// <summary>
        /// Set only after validation passes and Config is written, so Window_Closed can tell login
        /// from cancel.
        /// </summary>
        private bool _mSaved;

        /// <summary>
        /// If true, the user has canceled (didn't log in).
        /// </summary>
        public bool Canceled {
            // User's decision to cancel
            get { return _mCanceled; }
        }

        public LoginWindow() {
            InitializeComponent();
        }

        /// <summary>
        /// Button that logs the user in.
        /// </summary>
        private void button1_Click(object sender, RoutedEventArgs e) {
            // Both fields must be non-empty; the remember box may be unchecked.
            if (string.IsNullOrEmpty(_mTbUser.Text) || 
                string.IsNullOrEmpty(_mTbPass.Password)) {
                MessageBox.Show("One or more fields are empty.", "Cannot continue",
                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
                // Returning keeps the dialog open so the user can fill in the missing field.
                return;
            }

            Config.Password = _mTbPass.Password;
            Config.GoogleLogin = _mTbUser.Text;
            // IsChecked is a nullable bool; an indeterminate (null) state counts as not
            // remembering.
            Config.SavePassword = _mRemember.IsChecked == true;

            // This is so the Windows.Closed event knows user logged in.
            _mSaved = true;
            // _mSaved must be set before Close, because Close raises Closed.
            Close();
        }

        /// <summary>
        /// When the window is closed.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e) {
            if (!_mSaved)
                // User Closed the window but did not logged in.
                _mCanceled = true;
        }

        /// <summary>
        /// When the window is shown.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e) {
            // With a stored login, focus goes straight to the password box.
            if (!string.IsNullOrEmpty(Config.GoogleLogin)) {
                _mTbUser.Text = Config.GoogleLogin;
                _mTbPass.Focus();
            }
            else
                _mTbUser.Focus();
        }
    }
}
