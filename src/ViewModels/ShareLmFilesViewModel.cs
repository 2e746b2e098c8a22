using FluentFTP;
using MvvmHelpers;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace LineMinderPhoneApp.ViewModels
{
    /// <summary>
    /// View model for the share tab: downloads the selected day's log folder over FTP into a local
    /// dated folder, attaches every file to an e-mail, then deletes the local folder.
    /// </summary>
    public class ShareLmFilesViewModel :BaseViewModel
    {
        private string sIp;
        private bool notConnected;
        private string homeImage;
        private string downloadImage;
        /// <summary>
        /// Static, so the chosen date is shared by every instance of this view model.
        /// </summary>
        private static DateTime dateAndTime = DateTime.Now;
        private double downloadProgress = 0;
        /// <summary>
        /// Replaced with a new source at each download start and disposed in that download's
        /// finally block, so later Cancel calls may hit a disposed source.
        /// </summary>
        private CancellationTokenSource _cts = new CancellationTokenSource();
        private bool downloadIsEnabled = true;

        public ShareLmFilesViewModel()
        {
            LmUrl = Preferences.Get("lm_url", "http://192.168.0.10");
            
            HomeCommand = new Command(async () => await Shell.Current.GoToAsync("//tabbar/tab/home"));
            EditSourceCommand = new Command(async () => await Shell.Current.GoToAsync("//tabbar/tab/edit"));
            ShareLmFilesCommand = new Command(async () => await Shell.Current.GoToAsync("//tabbar/tab/share"));
            AboutPageCommand = new Command(async () => await Shell.Current.GoToAsync("//tabbar/tab/about"));

            DownloadCommand = new Command(async () => await DownloadFilesAsync());
            CancelDownloadCommand = new Command(CancelDownloadFiles);
            DownloadImage = "file_downloaddisabled.png";
            HomeImage = "mainmenuiconhomedisabled.png";
            PageAppearingCommand = new Command(OnPageAppearing);
            PageDisappearingCommand = new Command(OnPageDisappearing);

            // A changed source address stops any running download before the new host is read, so
            // a download never continues against the old host.
            MessagingCenter.Subscribe<EditSourceViewModel>(this, "URLUpdated", (sender) =>
            {
                StopDownload();
                LmUrl = Preferences.Get("lm_url", "http://192.168.0.10");

            });

            MessagingCenter.Subscribe<Connectivity, bool>(this, "ConnectionStatus", (sender, connected) =>
            {
                UpdateEnabledControls(connected);
            });
        }
        public ICommand PageAppearingCommand { private set; get; }
        public ICommand PageDisappearingCommand { private set; get; }

        void OnPageAppearing()
        {
            UpdateEnabledControls(Connectivity.Instance.CanReach);
            DownloadProgress = 0;
        }

        void OnPageDisappearing()
        {
            StopDownload();
        }

        private void StopDownload()
        {
            try
            {
                // Cancels only once; a second Cancel is skipped.
                if (_cts?.IsCancellationRequested == false)
                {
                    _cts?.Cancel();
                }
            }
            catch (ObjectDisposedException)
            {
                // Intentionally swallowed. The _cts variable is not null, but 
                // can sometimes throw the disposed exception. If already disposed,
                // it doesn't need to be cancelled
            }
            finally
            {
                // Runs even if cancelling threw, so the download button never stays disabled.
                DownloadEnabled(true);
                DownloadProgress = 0;
            }
        }

        private void UpdateEnabledControls(bool connected)
        {
            // update the can reach status for the control enabling
            NotConnected = !connected;

            // update the enabled status on the download and home images
            DownloadImage = connected ? "file_download.png" : "file_downloaddisabled.png";
            HomeImage = connected ? "mainmenuiconhome.png" : "mainmenuiconhomedisabled.png";
        }

        /// <summary>
        /// Write-only: takes the stored lm_url; the FTP code reads the host it leaves in sIp.
        /// </summary>
        public string LmUrl
        {
            set
            {
                sIp = value;

                // ftp only requires IP address, remove any http:// prefix
                sIp = sIp.Replace("https://", "");
                sIp = sIp.Replace("http://", "");
            }
        }

        public bool NotConnected { 
            get => notConnected; 
            set => SetProperty(ref notConnected, value); 
        }

        public string HomeImage { 
            get => homeImage; 
            set => SetProperty(ref homeImage, value); 
        }

        public string DownloadImage { 
            get => downloadImage; 
            set => SetProperty(ref downloadImage, value); 
        }


        public Command HomeCommand { get; }
        public Command EditSourceCommand { get; }
        public Command ShareLmFilesCommand { get; }
        public Command AboutPageCommand { get; }
        public Command DownloadCommand { get; }
        public Command CancelDownloadCommand { get; }

        public DateTime DateAndTime {
            get => dateAndTime;
            set => SetProperty(ref dateAndTime, value);
        }

        public double DownloadProgress
        {
            get => downloadProgress;
            set => SetProperty(ref downloadProgress, value);
        }

        public bool DownloadIsEnabled
        {
            get => downloadIsEnabled;
            set => SetProperty(ref downloadIsEnabled, value);
        }

        private void DownloadEnabled(bool isDownloadEnabled)
        {
            DownloadIsEnabled = isDownloadEnabled;
        }

        public async Task DownloadFilesAsync()
        {
            // handle download progress
            DownloadProgress = 0;
            // Disabled for the whole run and re-enabled in the finally block on every exit path.
            DownloadEnabled(false);

            // cancel if already downloading
            try
            {
                // Cancels any download still running from an earlier press before this one gets
                // its own token source.
                _cts?.Cancel();
            }
            catch (ObjectDisposedException)
            {
                // Intentionally swallowed. The _cts variable is not null, but 
                // can sometimes throw the disposed exception. If already disposed,
                // it doesn't need to be cancelled
            }
            // The old source is not disposed here; the earlier download's finally block disposes
            // it. This run keeps its own source in lCts, whatever download starts after it.
            var lCts = _cts = new CancellationTokenSource();
            
            try
            {
                using (FtpClient lFtpClient = new FtpClient(sIp, "<ftp-user>", "<ftp-password>")
                {
                    ConnectTimeout = 3000
                })
                {
                    try
                    {
                        await lFtpClient.ConnectAsync(lCts.Token);

                    }
                    catch (ObjectDisposedException)
                    {
                        // Shown only when the connect throws ObjectDisposedException; timeouts and
                        // socket errors go to the outer handlers.
                        await Application.Current.MainPage.DisplayAlert("Alert", "Cannot connect to " + sIp, "OK");
                        return;
                    }

                    List<String> lLogFiles = new List<string>();

                    // populate with the date folder in which to search
                    string lDataFolder = "/sdcard/LogFiles/" + dateAndTime.ToString("yyyyMMdd");

                    // Keyed by remote path with bytes transferred so far, so progress can be
                    // summed across files.
                    var lDownloadFiles = new Hashtable();
                    long lTotalBytes = 0;

                    if (await lFtpClient.DirectoryExistsAsync(lDataFolder,lCts.Token))
                    {
                        try
                        {
                            // get all log files and populate download files
                            foreach (var lFile in await lFtpClient.GetListingAsync(lDataFolder, FtpListOption.Recursive, lCts.Token))
                            {
                                if (lFile.Type != FtpFileSystemObjectType.File)
                                {
                                    continue;
                                }
                                lLogFiles.Add(lFile.FullName);
                                // Add throws on a duplicate path; the empty catch below then ends
                                // the listing with the files gathered so far.
                                lDownloadFiles.Add(lFile.FullName, 0);
                                // The total covers every file listed, so the progress ratio spans
                                // the whole batch.
                                lTotalBytes += lFile.Size;
                            }
                        }
                        catch (ArgumentException)
                        {
                        }
                    }

                    // handle update to the progress
                    void ProgressHandler(FtpProgress p)
                    {
                        // Keeps the latest byte count per file, so repeated reports for one file
                        // are not counted twice.
                        lDownloadFiles[p.RemotePath] = p.TransferredBytes;
                        long DataSoFar = 0;
                        foreach (DictionaryEntry de in lDownloadFiles)
                            DataSoFar += Convert.ToInt64(de.Value);
                        if (!lCts.IsCancellationRequested)
                        {
                            // Fraction of the total, 0 to 1. E.g. 300 of 1200 bytes gives 0.25. If
                            // the total is zero this divides by zero in floating point and gives
                            // NaN or infinity rather than throwing.
                            DownloadProgress = (DataSoFar) / (double)lTotalBytes;
                        }
                        else
                        {
                            DownloadProgress = 0;
                        }
                    }
                    
                    // create the progress object
                    var lProgress = new Progress<FtpProgress>(ProgressHandler);

                    // create the folder on the phone to store the files to be downloaded, emptied of any
                    // files that a cancelled or failed run left there
                    var lDefaultPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), dateAndTime.ToString("yyyyMMdd"));
                    if (Directory.Exists(lDefaultPath))
                    {
                        Directory.Delete(lDefaultPath, true);
                    }
                    Directory.CreateDirectory(lDefaultPath);

                    // download the files from phone to the created local folder
                    int countDownload = 0;

                    foreach (var logfile in lLogFiles)
                    {
                        int index = logfile.LastIndexOf('/');
                        if (index > -1)
                        {
                            string filename = logfile.Substring(index + 1);

                            // The token stops the file being downloaded, so a cancelled run never
                            // outlasts the page or the source address that started it.
                            await lFtpClient.DownloadFileAsync(lDefaultPath + "/" + filename, logfile, FtpLocalExists.Overwrite, FtpVerify.None, lProgress, lCts.Token);
                            countDownload = countDownload + 1;
                        }

                        // handle quick return
                        if (lCts.IsCancellationRequested)
                        {
                            // Returns inside the using block, so the local folder is not deleted
                            // on cancel; the next download of the date empties it.
                            return;
                        }
                    }
                    // No mail is composed when nothing was downloaded or when the download was
                    // cancelled.
                    if (countDownload > 0)
                    {
                        if (!lCts.IsCancellationRequested)
                        {
                            // get all the files in the folder
                            try
                            {
                                // Attaches every file now in the folder: those of this run.
                                string[] lFiles = Directory.GetFiles(lDefaultPath);

                                var lEmailMessage = new EmailMessage
                                {
                                    Subject = string.Format("LineMinder files from {0:yyyy-MMM-dd}", dateAndTime),
                                    Body = string.Format("Attached are LineMinder recording files from {0:yyyy-MMM-dd}", dateAndTime)
                                };

                                foreach (var f in lFiles)
                                {
                                    lEmailMessage.Attachments.Add(new EmailAttachment(f, "application/octet-stream"));
                                }

                                // Files are deleted right after this returns, so the mail app must
                                // have read the attachments by then.
                                await Email.ComposeAsync(lEmailMessage);
                            }
                            catch (FeatureNotSupportedException fbsEx)
                            {
                                await Application.Current.MainPage.DisplayAlert("Email not supported", fbsEx.Message, "OK");
                            }
                            catch (Exception ex)
                            {
                                await Application.Current.MainPage.DisplayAlert("Email Alert", ex.Message, "OK");
                            }
                        }
                    }
                    else
                    {
                        // A cancelled run shows no "not found" alert.
                        if (!lCts.IsCancellationRequested)
                        {
                            await Application.Current.MainPage.DisplayAlert("Alert", "No Log Files found for the selected Date", "OK");
                        }
                    }

                    DownloadEnabled(true);
                    
                    // remove the folder and its local files
                    Directory.Delete(lDefaultPath, true);
                }
            }
            catch (System.Net.Sockets.SocketException ex)
            {
                await Application.Current.MainPage.DisplayAlert("Alert", ex.Message, "OK");
                DownloadProgress = 0;
            }
            catch (TaskCanceledException)
            {
                DownloadProgress = 0;
            }
            catch (OperationCanceledException)
            {
                DownloadProgress = 0;
            }
            catch (FtpCommandException ex)
            {
                await Application.Current.MainPage.DisplayAlert("Alert", ex.Message, "OK");
                DownloadProgress = 0;
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Alert", ex.Message, "OK");
                DownloadProgress = 0;
            }
            finally
            {
                // Disposes this run's own source; a newer download started meanwhile keeps its own.
                lCts.Dispose();

                DownloadEnabled(true);
            }
        }

        public int ConvertToInt(double decimalValue)
        {
            // Convert.ToInt32 rounds to even, so 2.5 gives 2 and 3.5 gives 4, and values outside
            // the int range throw OverflowException.
            return Convert.ToInt32(decimalValue);
        }

        private void CancelDownloadFiles()
        {
            try
            {
                if (_cts?.IsCancellationRequested == false)
                {
                    _cts?.Cancel();
                }
            }
            catch (Exception)
            {
                // log that should have been cancelled
            }
            finally
            {
                DownloadProgress = 0;
            }
        }
    }
}
