using System.Windows;

namespace IxviVex.UI.Act
{
    /// <summary>
    /// Asks for the Windows account that the scheduled task runs as (ScheduledTask.CreateScheduledTask).
    /// </summary>
    public partial class EnterCredentialsForm : Window
    {
        public string username;
        public string password;
        public bool runWhenLoggedIn;

        public EnterCredentialsForm(string username)
        {
            InitializeComponent();
            txtUsername.Text = username;
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            username = txtUsername.Text;
            password = pwdPassword.Password;
            runWhenLoggedIn = chkRunWhenLoggedIn.IsChecked == true;
            DialogResult = true;
        }
    }
}
