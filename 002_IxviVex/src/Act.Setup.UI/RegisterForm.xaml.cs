/*
 * Shows a dialog that registers a serial number or starts a trial, using the email, serial and
 * product id held in the RegisterViewModel set as DataContext. Both handlers call Registrations
 * asynchronously and treat a non-null result with a blank error as success. On success the token
 * is written to both the public field and the view model, and the dialog closes with DialogResult
 * true. On failure an error box appears and the dialog stays open.
 */
using System;
using System.Windows;
using IxviVex.Models;

namespace IxviVex.UI
{
    /// <summary>
    /// Interaction logic for RegisterForm.xaml
    /// </summary>
    public partial class RegisterForm : Window
    {
        /// <summary>
        /// Stays null until one of the handlers succeeds.
        /// </summary>
        public string newRegistrationToken;

        public RegisterForm(RegisterViewModel vm)
        {
            InitializeComponent();
            this.DataContext = vm;
            // A user already in trial can only register with a serial number.
            if (vm.isInTrial)
                btnTrial.Visibility = Visibility.Hidden;
        }

        private async void Button_Click(object sender, RoutedEventArgs e)
        {
            var window = this;

            Registration registrationResult = await Registrations.RegisterSerialNumber(
                ((RegisterViewModel)window.DataContext).emailAddress,
                ((RegisterViewModel)window.DataContext).newSerialNumber,
                ((RegisterViewModel)window.DataContext).productId);

            // Success needs both a result and a blank error; a null result falls through to the
            // error box.
            if (registrationResult != null && string.IsNullOrWhiteSpace(registrationResult.error))
            {
                window.newRegistrationToken = registrationResult.token;
                ((RegisterViewModel)window.DataContext).newRegistrationToken = registrationResult.token;
                // Setting DialogResult to true ends ShowDialog with true, so the caller can read
                // the token afterwards.
                window.DialogResult = true;
                window.Close();
            }
            else
            {
                // With a null result or a null error the box shows an empty message.
                string message = "";
                if (registrationResult != null && registrationResult.error != null)
                    message = registrationResult.error;
                MessageBox.Show(message, "Register Attachments2OneDrive", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private async void btnTrial_Click(object sender, RoutedEventArgs e)
        {
            var window = this;

            // Unlike registration, the trial call sends no serial number.
            Registration registrationResult = await Registrations.StartTrial(
                ((RegisterViewModel)window.DataContext).emailAddress,
                ((RegisterViewModel)window.DataContext).productId);

            if (registrationResult != null && string.IsNullOrWhiteSpace(registrationResult.error))
            {
                ((RegisterViewModel)DataContext).newRegistrationToken = newRegistrationToken = registrationResult.token;
                window.DialogResult = true;
                window.Close();
            }
            else
            {
                String message = "";
                if (registrationResult != null && registrationResult.error != null)
                    message = registrationResult.error;
                MessageBox.Show(message, "Start Attachments2OneDrive Trial", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
