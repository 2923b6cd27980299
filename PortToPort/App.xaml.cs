/*
 * Sets up the process at startup: it forces software rendering, optionally checks internet
 * reachability, then shows the splash before normal startup. The check probes one address and
 * falls back to a second, and ends the process after a modal error dialog when both fail.
 */
using System;
using System.Net.Http;
using System.Windows;
using PortToPort.Classes;
using PortToPort.Forms;
using Application = System.Windows.Application;

namespace PortToPort
{
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {

            System.Windows.Media.RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
            // The check runs before the splash, so a failed check ends the process first.
            if (ProjectConfiguration.IsBralalor)
            {
                CheckInternetConnection();
            }
            Splash.BeginDisplay();
            base.OnStartup(e);
        }

        private void CheckInternetConnection()
        {
            try
            {
                // A failure of any type here moves on to the second address.
                TryConnectToWebsite("http://www.google.com");
            }
            catch
            {
                try
                {
                    TryConnectToWebsite("http://www.baidu.com");
                }
                catch (Exception ex)
                {
                    // The blocking .Result wraps request failures and timeouts in
                    // AggregateException; other exception types propagate out of startup.
                    if (ex is HttpRequestException || ex is AggregateException)
                    {
                        TerminateApplication();
                    }
                    else
                    {
                        throw;
                    }
                }
            }
        }

        private void TryConnectToWebsite(string websiteAddress)
        {
            using var httpClient = new HttpClient
            {
                Timeout = TimeSpan.FromSeconds(10)
            };
            // Any completed response counts as reachable, whatever its status code.
            using var result = httpClient.GetAsync(websiteAddress).Result;
        }

        private void TerminateApplication()
        {
            new NetworkConnectionError(Current.MainWindow)
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen
            }.ShowDialog();
            // Without a Windows Forms message loop, the process is ended directly with exit code
            // 1.
            if (System.Windows.Forms.Application.MessageLoop)
            {
                System.Windows.Forms.Application.Exit();
            }
            else
            {
                Environment.Exit(1);
            }
        }
    }
}
