/*
 * Starts the signage application. It turns on the client's feature flags and reads the
 * command-line options for the screen number, a forced playlist or a content folder, then loads
 * the icons. If ZipChecker accepts the icon, it registers error handlers and runs SignageForm on
 * the chosen display. Once the form closes it logs errors, stops the client and kills its own
 * process.
 */
using System;
using System.Windows.Forms;
using Teltevex.Client;
using System.Drawing;
using Teltevex.Client.GUI;
using Teltevex.Client.GUI.Zip;
using Teltevex.Client.User;

namespace Teltevex.Signage
{
    public static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] Args)
        {
            // These calls set process-wide Windows Forms behaviour and must come before the first
            // window is created, which is why they open Main.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Set the unhandled exception mode to force all Windows Forms errors to go through
            // our handler.
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);

            if (AppSettings.AllowMultipleInstances == false)
            {
                Tools.CloseOld("Teltevex Signage");
            }

            Tools.TurnOffCriticalErrors();
            // The logos and feature flags are all set before GetDisplay and SignageForm run.
            AppSettings.LogoWhite = new Bitmap(typeof(SignageForm), "TeltevexSignageWhite.png");
            AppSettings.LogoBlack = new Bitmap(typeof(SignageForm), "TeltevexSignageBlack.png");
            AppSettings.HasPin = true;
            AppSettings.HasBackOffice = true;
            AppSettings.IsAutoHide = true;
            AppSettings.HasTemperature = true;
            AppSettings.HasTransitions = true;
            AppSettings.HasMultiDisplay = true;
            AppSettings.HasCopyLocal = true;
            AppSettings.HasDirectoryUpdate = true;
            AppSettings.HasKeyboard = true;
            AppSettings.HasKeepOnTop = true;


            // Screen stays 0 unless a "Screen=" argument is given; ScreenSet tells SignageForm
            // whether the screen was chosen explicitly.
            int Screen = 0;
            bool ScreenSet = false;
            if (Args.Length > 0)
            {
                // An exception while reading arguments ends the loop silently, so later arguments
                // are skipped and defaults stay.
                try
                {
                    for (int i=0;i<Args.Length;i++)
                    {
                        // Quotes are stripped first, so "Playlist=\"My List\"" becomes
                        // "Playlist=My List"; an argument matching no option or existing folder is
                        // ignored.
                        Args[i] = Args[i].Replace("\"", "");
                        if (Args[i].StartsWith("Screen="))
                        {
                            Screen = Tools.ToInt(Args[i].Substring(7));
                            ScreenSet = true;
                        }
                        else if (Args[i].StartsWith("Playlist="))
                        {
                            Playlists.PlaylistForce = Args[i].Substring(9);
                        }
                        else if (System.IO.Directory.Exists(Args[i]))
                        {
                            AppSettings.SetTempContentFolder(Args[i]);
                        }
                    }
                }
                catch
                {
                    
                }
            }
            Display NewDisplay = AppSettings.GetDisplay(Screen);

            Icons.LoadIcons(
                Tico.Pin, Tico.ZoomIn, Tico.Back, Tico.Next, Tico.Globe, Tico.Shopping_Cart, Tico.Printer, Tico.Image, Tico.Pages,
                Tico.Application_Blue, Tico.Heart, Tico.Report, Tico.Hand, Tico.Currency_Pound, Tico.Currency_Dollar, Tico.Book, Tico.Transition,
                Tico.Friends, Tico.Music, Tico.Film, Tico.DotNet, Tico.Phone, Tico.Telephone, Tico.Email_Go, Tico.Script, Tico.Web_Build, Tico.Cog, Tico.Page_Red, Tico.Film_Save,
                Tico.Money_Euro, Tico.Money_Dollar, Tico.Money_Pound, Tico.Page_Add, Tico.Television, Tico.Rss, Tico.Copy_Local, Tico.New, Tico.Drive, Tico.Resize_FromTopLeft, Tico.Undo, Tico.Bookmark,
                Tico.Resize_FromTopRight, Tico.Redo, Tico.Calendar, Tico.Bookmark_Go, Tico.Clock, Tico.Folder, Tico.Sound, Tico.Lock,
                Tico.Key, Tico.Picture, Tico.Font, Tico.Weather_Sun, Tico.Monitor, Tico.Home, Tico.Resize_FromBottomRight, Tico.Information
            );
            Icon Ico = new Icon(typeof(SignageForm), "SignageIcon.ico");
            if(ZipChecker.Check(Ico) == false)
            {
                Teltevex.Client.GUI.Utilities.Power.QuitToDesktop();
            }
            else
            {
                OnceForm.Show(Ico, false, true);
                Teltevex.Client.GUI.Utilities.Sleep.On = true;
                Application.AddMessageFilter(new RightClick());
                // ThreadException receives exceptions thrown on the UI thread, as selected by
                // CatchException above, while UnhandledException receives those from other
                // threads; both show the error form.
                Application.ThreadException += new System.Threading.ThreadExceptionEventHandler(Application_ThreadException);
                AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
                try
                {
                    // Application.Run blocks until the form closes, and the shutdown steps below
                    // run only after that.
                    Application.Run(new SignageForm(NewDisplay, ScreenSet));
                }
                catch (Exception Ex)
                {
                    ErrorForm.ShowError(Ex);
                }
               
                Errors.LogImportantErrors();
                Teltevex.Client.GUI.Utilities.Sleep.On = false;
                SignageClient.Stop();
                // Killing the process ends it at once, even if threads started by the client are
                // still running.
                System.Diagnostics.Process.GetCurrentProcess().Kill();
            }
            
        }

        static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            ErrorForm.ShowError(e.ExceptionObject);
        }

        static void Application_ThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
        {
            ErrorForm.ShowError(e.Exception);
           
        }

    }
}
