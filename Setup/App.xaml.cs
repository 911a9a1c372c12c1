using System.Windows;
using IxviVex;
using Microsoft.Identity.Client;

namespace EmailSync_UI
{
    /// <summary>
    /// The settings program: opens MainWindow (StartupUri). Its Microsoft sign-in is the shared GraphApp's,
    /// with the token cache that the archiver reads.
    /// </summary>
    public partial class App : Application
    {
        public static IPublicClientApplication PublicClientApp => GraphApp.PublicClientApp;
    }
}
