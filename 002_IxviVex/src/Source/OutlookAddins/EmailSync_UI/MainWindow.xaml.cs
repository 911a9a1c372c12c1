/*
 * Provides the settings window for the document archive tool: it loads an INI settings file into a
 * SettingsViewModel used as DataContext, lets the user edit connection, account and scheduling
 * options, and writes them back. Every handler reaches the shared state by casting DataContext to
 * SettingsViewModel, so DataContext must be set before any handler runs. Password boxes are not
 * bound, so their values are copied in on load and passed as SecureString on save. Email accounts
 * are authorised through MSAL, and the resulting access token is reused for Graph calls that list
 * drives and upload files. A scheduled task runs the archiving outside this window.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using IxviVex.DocArchive;
using EmailSync_UI;
using System.Security;
using Microsoft.Identity.Client;
using Microsoft.Win32.TaskScheduler;

namespace IxviVex.UI
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// View model reference shared by SaveSettings, btnTesAPI_Click and btnTask_Click; each
        /// reassigns it from DataContext before use, so it never carries stale data between
        /// handlers.
        /// </summary>
        SettingsViewModel s;
        Settings loadedSettings;
        /// <summary>
        /// Shared MSAL client taken from the application object; its token cache is what
        /// AuthoriseEmailAccount queries and clears.
        /// </summary>
        IPublicClientApplication app = App.PublicClientApp;
        /// <summary>
        /// Relative file name, so it resolves against the process's current working directory, both
        /// when loading here and when the scheduled task's action is built from it.
        /// </summary>
        string settingsFilename = @"Documentarchive.ini";
        /// <summary>
        /// Used only to put the running version into the support mail subject.
        /// </summary>
        private string currentApplicationVersion = "";

        public MainWindow()
        {
            try
            {
                InitializeComponent();
                // Assembly here is the project's own type, not System.Reflection.Assembly; its
                // Version feeds both the title bar and the support mail subject.
                var assembly = new Assembly();
                Title = Title + " (version " + assembly.Version + "), Windows 11 / Laptop or PC";
                this.currentApplicationVersion = "Version " + assembly.Version;

                // Load settings
                if (File.Exists(settingsFilename))
                    loadedSettings = Settings.Load(settingsFilename);
                else
                    loadedSettings = new Settings();
                // Settings files without an account section leave userAccount null; creating one
                // here keeps the view model and later userAccount.emailAddress reads from failing.
                if (loadedSettings.userAccount == null)
                {
                    loadedSettings.userAccount = new DocArchive.UserCredentials();
                }
                DataContext = new SettingsViewModel(loadedSettings);

                // PasswordBox.Password cannot be data bound, so the stored values are decoded and
                // pushed in by hand.
                pwdActPassword.Password = Settings.LoadPassword(loadedSettings.actPassword);
                pwdSqlPassword.Password = Settings.LoadPassword(loadedSettings.sqlPassword);

                // Handlers are attached only after the passwords are filled, so the assignments
                // above do not mark the settings as changed.
                this.Loaded += MainWindow_Loaded;
                this.pwdSqlPassword.PasswordChanged += Password_PasswordChanged;
                this.pwdActPassword.PasswordChanged += Password_PasswordChanged;
            }
            catch (Exception ex)
            {
                // Any failure during start-up is reported but the window still opens.
                MessageBox.Show(ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
                // If the failure happened before DataContext was set, a default view model is
                // installed so the casts in every handler still succeed; a failure after that
                // point keeps the loaded settings.
                if (DataContext == null)
                {
                    loadedSettings = new Settings();
                    loadedSettings.userAccount = new DocArchive.UserCredentials();
                    DataContext = new SettingsViewModel(loadedSettings);
                }
            }
        }

        /// <summary>
        /// Shared by both password boxes, which are outside the binding that otherwise tracks
        /// edits.
        /// </summary>
        private void Password_PasswordChanged(object sender, RoutedEventArgs e)
        {
            ((SettingsViewModel)DataContext).hasChanges = true;
        }

        /// <summary>
        /// Clears any change flag raised while the window and its bindings were being built, so an
        /// untouched window closes without a prompt.
        /// </summary>
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            ((SettingsViewModel)DataContext).hasChanges = false;
            // Calls all three mode handlers; each acts only if its own checkbox is checked, so
            // exactly the layout for the saved mode is applied.
            chkActSdk_Checked(sender, e);
            chkActApi_Checked(sender, e);
            chkActSQL_Checked(sender, e);
        }

        /// <summary>
        /// Yes saves and closes, No closes without saving, Cancel keeps the window open; with no
        /// pending changes it closes at once.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Save unsaved changes?
            if (((SettingsViewModel)DataContext).hasChanges)
            {
                // Prompt user and ask to save settings
                var result = MessageBox.Show("The settings have changed.\r\nDo you want to save the settings now?", Title, MessageBoxButton.YesNoCancel, MessageBoxImage.Exclamation);

                if (result == MessageBoxResult.Yes)
                {
                    SaveSettings(true);
                    base.OnClosing(e);
                }
                else if (result == MessageBoxResult.Cancel)
                {
                    // Setting Cancel stops the close, leaving the window and its edits in place.
                    e.Cancel = true;
                }
                else
                {
                    base.OnClosing(e);
                }
            }
            else
            {
                base.OnClosing(e);
            }
        }
        /// <summary>
        /// Runs after the window has closed and asks again; on Yes it saves without the
        /// confirmation message.
        /// </summary>
        private void MainWindow_Closed(object sender, EventArgs e)
        {
            if (MessageBox.Show("Do you want to save the settings\r\nbefore closing the application window?", Title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                SaveSettings(false);
        }
        
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            SaveSettings(true);
        }
        /// <summary>
        /// Builds a Settings object from the view model plus the two SecureString passwords, writes
        /// it to settingsFilename, then clears the change flag; if Save throws, the flag stays set
        /// and no confirmation appears.
        /// </summary>
        private void SaveSettings(bool displayPrompt = true)
        {
            // Save settings
            s = this.DataContext as SettingsViewModel;
            ((SettingsViewModel)DataContext).toDocArchiveSettings(pwdActPassword.SecurePassword, pwdSqlPassword.SecurePassword).Save(settingsFilename);

            if (displayPrompt)
                MessageBox.Show("The settings were saved.");

            ((SettingsViewModel)DataContext).hasChanges = false;
        }

        /// <summary>
        /// Toggles authorisation for the configured email account and then shows the label the view
        /// model now reports, which may switch between authorise and de-authorise wording.
        /// </summary>
        private async void btnTestMasterAccount_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var s = (SettingsViewModel)DataContext;

                // Receives a token, or null after the account was de-authorised.
                s.userAccount.accessToken = await AuthoriseEmailAccount(s.userAccount.emailAddress, s.userAccount.authoriseLabel);
                btnTestMasterAccount.Content = s.userAccount.authoriseLabel;
            }
            catch (OperationCanceledException)
            {
            }
        }
        /// <summary>
        /// Empty handler; the registration dialog is opened by btnRegister_Click.
        /// </summary>
        private async void RegisterAccount_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Returns an access token, returns null after a confirmed de-authorisation, or throws
        /// OperationCanceledException; callers treat that exception as no change. A blank email
        /// address skips everything and ends in the final throw. The current label decides the
        /// direction: "Authorised" means clear the cached account, anything else means acquire a
        /// token.
        /// </summary>
        async Task<string> AuthoriseEmailAccount(string emailAccount, string action)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(emailAccount))
                {
                    AuthenticationResult result = null;
                    IAccount account = null;
                    var accounts = await app.GetAccountsAsync();
                    // Looks for a cached MSAL account with a case-insensitive user name match;
                    // account stays null if none is cached.
                    account = accounts.FirstOrDefault(x => x.Username.Equals(emailAccount, StringComparison.CurrentCultureIgnoreCase));

                    if (action.Equals("Authorised", StringComparison.CurrentCultureIgnoreCase))
                    {
                        // De-authorising removes the account from the MSAL cache and clears the
                        // registration token, then marks the settings as changed so the removal
                        // gets saved.
                        if (MessageBox.Show("The account cache for email account '" + emailAccount + "' will be cleared!\r\nDo you want to continue?", this.Title, MessageBoxButton.OKCancel, MessageBoxImage.Warning) == MessageBoxResult.OK)
                        {
                            app.RemoveAsync(account).Wait();
                            ((SettingsViewModel)DataContext).userAccount.registrationToken = null;
                            ((SettingsViewModel)DataContext).hasChanges = true;

                            return (null);
                        }

                        // Declining the confirmation throws inside the outer try, so the outer
                        // handler also shows its failure message before the method ends with the
                        // final throw.
                        throw new OperationCanceledException();
                    }

                    // Acquire the token silently
                    string[] scopes = new string[] { "User.Read", "Mail.ReadBasic", "Mail.Read" };
                    // Tries the cache first so a still-valid token or a refresh needs no user
                    // interaction.
                    try
                    {
                        result = await app.AcquireTokenSilent(scopes, account).ExecuteAsync();

                        return result.AccessToken;
                    }
                    catch (MsalUiRequiredException)
                    {
                        try
                        {
                            // Only a MsalUiRequiredException leads here; ForceLogin always shows
                            // the sign-in page even if a browser session exists, and the owner
                            // handle keeps the dialog attached to this window.
                            result = await app.AcquireTokenInteractive(scopes)
                                .WithAccount(account)
                                .WithParentActivityOrWindow(new System.Windows.Interop.WindowInteropHelper(this).Handle)
                                .WithPrompt(Microsoft.Identity.Client.Prompt.ForceLogin)
                                .ExecuteAsync();
                            if (result != null)
                                return result.AccessToken;
                        }
                        catch (MsalException me)
                        {
                            // Interactive failure is reported, then control falls through to the
                            // final throw.
                            System.Windows.MessageBox.Show("MSAL interactive token acquisition failed." + Environment.NewLine + me.Message);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any other silent-acquisition error is reported without trying the
                        // interactive path.
                        MessageBox.Show("Silent token acquisition failed." + Environment.NewLine + ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    "The authentication to the email account failed.\r\nPlease try to login with a web browser!" + Environment.NewLine + Environment.NewLine + ex.Message,
                    "Authentication",
                    MessageBoxButton.OK,
                    MessageBoxImage.Hand);
            }

            // Every path that did not return ends here, so callers never receive a token from a
            // failed attempt.
            throw new OperationCanceledException();
        }

        /// <summary>
        /// SDK mode shows the database host and the Act! user name and password, hides the web API
        /// and SQL fields, and replaces the Notes option with a warning.
        /// </summary>
        private void chkActSdk_Checked(object sender, RoutedEventArgs e)
        {
            if (chkActSDK.IsChecked == true)
            {
                lblDBHost.Text = "Database host";
                lblDBHost.Visibility = txtDBHost.Visibility = Visibility.Visible;

                lblActWebApiUrl.Visibility = txtActWebApiUrl.Visibility = lblActWebApiSuffix.Visibility = lblActWebApiUrl.Visibility = Visibility.Collapsed;

                lblActUser.Visibility = txtActUsername.Visibility = lblActPassword.Visibility = pwdActPassword.Visibility = Visibility.Visible;

                lblSqlPassword.Visibility = pwdSqlPassword.Visibility = lblSqlUser.Visibility = txtSqlUsername.Visibility = pnlSqlAuth.Visibility = Visibility.Collapsed;

                // Collapse Notes
                chkNotes.Visibility = Visibility.Collapsed;
                lblNotesWarning.Visibility = Visibility.Visible;
            }
        }
        /// <summary>
        /// Web API mode shows the API URL and the Act! credentials, and hides the database host and
        /// SQL fields.
        /// </summary>
        private void chkActApi_Checked(object sender, RoutedEventArgs e)
        {
            if (chkActAPI.IsChecked == true)
            {
                lblSqlPassword.Visibility = pwdSqlPassword.Visibility = lblSqlUser.Visibility = txtSqlUsername.Visibility = pnlSqlAuth.Visibility = Visibility.Collapsed;

                lblActUser.Visibility = txtActUsername.Visibility = lblActPassword.Visibility = pwdActPassword.Visibility = Visibility.Visible;

                lblDBHost.Visibility = txtDBHost.Visibility = Visibility.Collapsed;

                lblActWebApiUrl.Visibility = txtActWebApiUrl.Visibility = lblActWebApiSuffix.Visibility = lblActWebApiUrl.Visibility = Visibility.Visible;

                // Collapse Notes
                chkNotes.Visibility = Visibility.Collapsed;
                lblNotesWarning.Visibility = Visibility.Visible;
            }
        }
        /// <summary>
        /// SQL mode reuses the host text box for the Active Directory domain name, hides the Act!
        /// credentials and API URL, and is the only mode that shows the Notes option.
        /// </summary>
        private void chkActSQL_Checked(object sender, RoutedEventArgs e)
        {
            if (chkActSQL.IsChecked == true)
            {
                lblActWebApiUrl.Visibility = txtActWebApiUrl.Visibility = lblActWebApiSuffix.Visibility = lblActWebApiUrl.Visibility = Visibility.Collapsed;

                lblActUser.Visibility = txtActUsername.Visibility = lblActPassword.Visibility = pwdActPassword.Visibility = Visibility.Collapsed;

                lblDBHost.Visibility = txtDBHost.Visibility = Visibility.Visible;
                lblDBHost.Text = "Active Directory Domain Name";

                pnlSqlAuth.Visibility = Visibility.Visible;

                // Windows authentication needs no SQL user or password, so those fields follow the
                // state of chkWinAuth.
                lblSqlPassword.Visibility = pwdSqlPassword.Visibility = lblSqlUser.Visibility
                    = txtSqlUsername.Visibility = (chkWinAuth.IsChecked == true ? Visibility.Collapsed : Visibility.Visible);

                // Show Notes
                chkNotes.Visibility = Visibility.Visible;
                lblNotesWarning.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Paired with chkSqlAuth_Checked; the two toggle the SQL credential fields when the
        /// authentication choice changes.
        /// </summary>
        private void chkWinAuth_Checked(object sender, RoutedEventArgs e)
        {
            lblSqlPassword.Visibility = pwdSqlPassword.Visibility = lblSqlUser.Visibility
                    = txtSqlUsername.Visibility = Visibility.Collapsed;
        }
        private void chkSqlAuth_Checked(object sender, RoutedEventArgs e)
        {
            lblSqlPassword.Visibility = pwdSqlPassword.Visibility = lblSqlUser.Visibility
                    = txtSqlUsername.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Tests the web API log on with the unsaved values on screen, including the plain password
        /// from the box; a blank or whitespace token counts as refused.
        /// </summary>
        private async void btnTesAPI_Click(object sender, RoutedEventArgs e)
        {
            s = this.DataContext as SettingsViewModel;
            try
            {
                var token = await new ActWebApi(s.actWebApiUrl, s.actDatabaseName, s.actUsername, pwdActPassword.Password).AuthoriseAsync(true);
                MessageBox.Show(string.IsNullOrWhiteSpace(token) ? "The Act! Web API refused the log on." : "The Act! Web API accepted the log on.", "Test");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Test", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnOpenScheduler_Click(object sender, RoutedEventArgs e)
        {
            ScheduledTask.OpenTaskScheduler();
        }

        /// <summary>
        /// Acts as a three-state button whose caption shows the task state: it creates the task,
        /// starts it or stops it, then refreshes the caption from the view model.
        /// </summary>
        private void btnTask_Click(object sender, RoutedEventArgs e)
        {
            s = this.DataContext as SettingsViewModel;

            // Without a database name neither the default task name nor a useful task can be
            // built, so nothing is done.
            if (string.IsNullOrWhiteSpace(s.actDatabaseName))
            {

                MessageBox.Show(
                    @"You have not specified the 'SQL Server database name'.
Please click 'OK' and specify database settings first.",
                    ScheduledTask.taskName,
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);

                return;
            }

            // "Not Installed" must be tested before "Installed", because the longer text also
            // contains the shorter one and would otherwise be taken for an installed task.
            if (((string)btnTask.Content).Contains("Not Installed"))
            {
                // Default name example: database "Sales" gives "Document archive upload Sales"; a
                // name already set is kept.
                if (string.IsNullOrWhiteSpace(s.ScheduledTaskName))
                    s.ScheduledTaskName = "Document archive upload " + s.actDatabaseName;

                // Runs every day from 07:05, repeating every 10 minutes for 12 hours, so the last
                // run starts around 19:05.
                DailyTrigger trigger = new DailyTrigger(1);
                trigger.SetRepetition(TimeSpan.FromMinutes(10), TimeSpan.FromHours(0).Add(TimeSpan.FromHours(12)));
                trigger.StartBoundary = DateTime.Today.Add(TimeSpan.FromHours(7).Add(TimeSpan.FromMinutes(5)));

                // The task's action points at the same settings file, so the archiver reads what
                // this window saved.
                ExecAction archiveAction = ScheduledTask.ArchiveAction(settingsFilename);


                var info = ScheduledTask.CreateScheduledTask(
                        ScheduledTask.taskName + " to disk archiving",
                        s.ScheduledTaskName,
                        "The scheduled task to upload mail item, documents and activities to a file archive disk",
                        trigger,
                        archiveAction,
                        false);

                ((SettingsViewModel)DataContext).ScheduledTaskName = s.ScheduledTaskName;
            }
            else if (((string)btnTask.Content).Contains("Installed"))
            {
                // Timer Service
                ScheduledTask.StartScheduledTask(s.ScheduledTaskName);
            }
            else if (((string)btnTask.Content).Contains("Enabled"))
            {
                ScheduledTask.StopScheduledTask(s.ScheduledTaskName);
            }

            // The caption comes from the view model, not from the action above.
            btnTask.Content = s.ScheduleTaskText;
        }

        /// <summary>
        /// Lists the drives of the configured SharePoint URL with the access token stored by
        /// authorisation; the list is cleared first so a failed call leaves it empty.
        /// </summary>
        private async void btnSelectSite_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                cmbSites.Items.Clear();
                var drives = await new DocumentArchiveMSGraph(((SettingsViewModel)this.DataContext).userAccount.emailAddress, ((SettingsViewModel)this.DataContext).userAccount.accessToken).GetMyDrives(((SettingsViewModel)this.DataContext).sharepointUrl);

                foreach (var driveName in drives)
                    cmbSites.Items.Add(driveName);
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format("{0}: {1}", ex.GetType(), ex.Message), "Select site", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Uploads one user-chosen file to the site resolved from the SharePoint URL, keeping its
        /// file name under a fixed folder prefix, and shows the string the upload returns.
        /// </summary>
        private async void btnUpload_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var f = new System.Windows.Forms.OpenFileDialog();

                if (f.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    var graph = new DocumentArchiveMSGraph(((SettingsViewModel)DataContext).userAccount.emailAddress, ((SettingsViewModel)DataContext).userAccount.accessToken);

                    var siteId = await graph.GetMySiteId(((SettingsViewModel)DataContext).sharepointUrl);
                    var fileName = System.IO.Path.GetFileName(f.FileName);
                    var path = string.Concat("VelnetoFolder\\", fileName);
                    var result = await graph.UploadFile(f.FileName, path, siteId);

                    System.Windows.MessageBox.Show(result);
                }
            }
            catch (Exception ex)
            {
                // The helper's message is shown, with the inner exception detail requested by its
                // second argument.
                System.Windows.MessageBox.Show(Logging.InnerExceptionMessage(ex, true), "Error trying to upload file to Team SharePoint website link");
            }
        }

        /// <summary>
        /// Opens the registration dialog with the decrypted current registration; only a true
        /// dialog result stores the new token, while cancel or close keeps the old one.
        /// </summary>
        private void btnRegister_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SettingsViewModel s = (SettingsViewModel)this.DataContext;

                Nullable<bool> registered;
                var registerVM = new RegisterViewModel();
                registerVM.emailAddress = s.userAccount.emailAddress;
                registerVM.currentRegistration = Token.DecryptToken(s.userAccount.registrationToken);
                registerVM.productId = "Outlook Add-in for Document Archive";
                var newRegister = new RegisterForm(registerVM);
                registered = newRegister.ShowDialog();

                if (registered == true)
                {
                    s.userAccount.registrationToken = newRegister.newRegistrationToken;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Checking for new application version", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// The three link buttons hand a URL or mail link to the default browser or mail handler.
        /// </summary>
        private void btnGuide_Click(object sender, RoutedEventArgs e)
        {
            Applications.OpenWebPage_InDefaultBrowser("https://downloads.example/docarchive/guide/dk/vejledning");
        }
        private void btnDownload_Click(object sender, RoutedEventArgs e)
        {
            Applications.OpenWebPage_InDefaultBrowser(@"https://downloads.example/docarchive/download/dk");
        }
        private void btnEmail_Click(object sender, RoutedEventArgs e)
        {
            // The support mail subject carries currentApplicationVersion, which is empty if the
            // constructor failed before setting it.
            Applications.OpenWebPage_InDefaultBrowser(@"mailto:support@vendor.example?Subject=Archive-Assistance:" + currentApplicationVersion + "&Body=Problem with the new beta register-button.");
        }
    }
}
