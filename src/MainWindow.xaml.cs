/*
 * Lets the user choose a source folder, a destination folder and a new shooting date, then saves
 * each .jpg or .JPG file from the source into the destination with its EXIF DateTimeOriginal tag
 * set to that date. Both folder buttons share one FolderBrowserDialog and store their choices in
 * fields that the run and the log menu read. The run loops on the UI thread, pushing progress-bar
 * updates through the dispatcher and appending one line per photo to ZZZZ_Log.txt in the
 * destination folder. The log menu item later opens that file. A run needs both folders and a date
 * chosen first.
 */
using PhotoExifEditor.Etc_1;
using Photo_Exif_Editor.Etc_1.Exif_Lib;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Forms;
using Xceed.Wpf.Toolkit;

using System.Threading;
using System.ComponentModel;

namespace PhotoExifEditor
{
    /// <summary>
    /// MainWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Set only by the source button, together with txtSrcFolder_Path, so an empty text box
        /// means this is still null.
        /// </summary>
        string strSrcFolderPath;
        string strDestFolderPath;
        /// <summary>
        /// Kept in step with the date picker by its ValueChanged handler; the run writes this
        /// value, not the picker's.
        /// </summary>
        DateTime dNewTaken_DateTime;

        /// <summary>
        /// A single dialog instance serves both folder buttons.
        /// </summary>
        System.Windows.Forms.FolderBrowserDialog fb = new FolderBrowserDialog();

        public MainWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.tbProgressbar.Text = "";
        }

        private void MenuItem_Open_Log_Click(object sender, RoutedEventArgs e)
        {
            if (this.txtDestFolder_Path.Text == "")
            {
                System.Windows.MessageBox.Show("Please select a folder to import photos.");
                this.btSelect_DestFolder_Path.Focus();
                return;
            }

            // This must match the path the run appends to, so the menu opens the same log that
            // processing builds.
            string strLogFilePath = strDestFolderPath + @"\ZZZZ_Log.txt";
            if (!File.Exists(strLogFilePath))
            {
                System.Windows.MessageBox.Show("There is no log in this folder yet; Run writes one.");
                return;
            }

            // Opens the log file with its associated program.
            System.Diagnostics.Process.Start(strLogFilePath);
           
        }

        private void MenuItem_Program_Exit_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Application.Current.Shutdown();
        }

        private void MenuItem_Program_Info_Click(object sender, RoutedEventArgs e)
        {
            Etc_1.wndProgram_Info dDlg = new Etc_1.wndProgram_Info();

            dDlg.ShowDialog();
        }

        private void btSelect_SrcFolder_Path_Click(object sender, RoutedEventArgs e)
        {
            DialogResult dr = fb.ShowDialog();
            if (dr == System.Windows.Forms.DialogResult.OK)
            {
                strSrcFolderPath = fb.SelectedPath;
                this.txtSrcFolder_Path.Text = fb.SelectedPath;
            }
        }

        private void btSelect_DestFolder_Path_Click(object sender, RoutedEventArgs e)
        {
            DialogResult dr = fb.ShowDialog();
            if (dr == System.Windows.Forms.DialogResult.OK)
            {
                strDestFolderPath = fb.SelectedPath;
                this.txtDestFolder_Path.Text = fb.SelectedPath;
            }
        }

        /// <summary>
        /// Matches DependencyObject.SetValue, so the progress bar's setter can be queued through
        /// its Dispatcher.
        /// </summary>
        private delegate void UpdateProgressBarDelegate(
        System.Windows.DependencyProperty dp, Object value);
        

        private void btProcessing_Click(object sender, RoutedEventArgs e)
        {
            if (this.txtSrcFolder_Path.Text == "")
            {
                System.Windows.MessageBox.Show("Please select the photo folder to change the shooting date of the photo.");
                this.btSelect_SrcFolder_Path.Focus();
                return;
            }

            if (this.txtDestFolder_Path.Text == "")
            {
                System.Windows.MessageBox.Show("Please select a folder to import photos.");
                this.btSelect_DestFolder_Path.Focus();
                return;
            }

            // The picker's value is checked here, but the photos receive dNewTaken_DateTime, which
            // the ValueChanged handler copies from it.
            if (this.dtpNewTaken_DateTime.Value == null)
            {
                System.Windows.MessageBox.Show("Please change the shooting date of the photo.");
                this.dtpNewTaken_DateTime.Focus();
                return;
            }

            DateTime dateTimeValue;
            string strDestFileName = "";
            string strDestFilePath = "";
            string strDestFileExt = "";

            DirectoryInfo diSrcFolder = new DirectoryInfo(strSrcFolderPath);
            // Only top-level files are read; subfolders are not visited, and a failure here falls
            // outside the try below.
            FileInfo[] fi = diSrcFolder.GetFiles();

             
            progressBar1.Minimum = 0;

            // Maximum counts every file, JPEG or not, while the loop advances only per JPEG: with
            // 10 files of which 4 are JPEGs, the bar stops at 4 of 10 until a clean finish sets it
            // to 10.
            progressBar1.Maximum = fi.Length;

            progressBar1.Value = 0;



            double dProgressValue = 0; // 증가 막대기 초깃값을 설정한다. 
            this.tbProgressbar.Text = "The program is currently changing the date and time of the photo.";

            // ProgressBar1 프롤그레스바에 대한 값을 조정할 때 Thread 충돌이 발생하여
            // 크로스 스레드 작업의 잘못(비 유효한 작업) 배제하기 위해서 Dispatcher를 설정 후 DispatcherPriority를
            // Thread priority를 밑으로 내려서(전체 수행과 상관없이 낮게 UI 업데이트)  Invoke 한다.

            UpdateProgressBarDelegate updatePbDelegate
                = new UpdateProgressBarDelegate(progressBar1.SetValue);

            try
            {
                foreach (var file in fi)
                {
                    strDestFileName = file.Name;
                    strDestFileExt = System.IO.Path.GetExtension(strDestFileName);

                    // The comparison is case-sensitive, so only these two spellings pass, and a
                    // name ending in .Jpg or .jpeg is skipped.
                    if ((strDestFileExt == ".JPG") || (strDestFileExt == ".jpg"))
                    {
                        // The copy keeps the source file name inside the destination folder.
                        strDestFilePath = System.IO.Path.Combine(strDestFolderPath, strDestFileName);

                        Photo_Exif_Editor.Etc_1.Exif_Lib.ExifData newJpegInfo = new Photo_Exif_Editor.Etc_1.Exif_Lib.ExifData(file.FullName);

                        // Both branches write the new date whether or not the tag already existed;
                        // they differ only in the log line, which names the old date where there was one.
                        if (newJpegInfo.GetTagValue(ExifTag.DateTimeOriginal, out dateTimeValue, ExifDateFormat.DateAndTime))
                        {
                            newJpegInfo.SetTagValue(ExifTag.DateTimeOriginal, dNewTaken_DateTime, ExifDateFormat.DateAndTime);

                            newJpegInfo.Save(strDestFilePath);
                            // The log is appended to and never cleared, so it gains one line per
                            // photo across runs, formatted as name : old -> new with 24-hour
                            // yyyy-MM-dd HH:mm:ss times.
                            File.AppendAllText(strDestFolderPath + @"\ZZZZ_Log.txt", strDestFileName + " : " + dateTimeValue.ToString("yyyy-MM-dd HH:mm:ss") + " -> " + dNewTaken_DateTime.ToString("yyyy-MM-dd HH:mm:ss") + Environment.NewLine);
                        }
                        else
                        {
                            newJpegInfo.SetTagValue(ExifTag.DateTimeOriginal, dNewTaken_DateTime, ExifDateFormat.DateAndTime);

                            newJpegInfo.Save(strDestFilePath);
                            File.AppendAllText(strDestFolderPath + @"\ZZZZ_Log.txt", strDestFileName + " : (no shooting date) -> " + dNewTaken_DateTime.ToString("yyyy-MM-dd HH:mm:ss") + Environment.NewLine);
                        }

                        dProgressValue = dProgressValue + 1;
                        // Invoked from the UI thread at Background priority, this call returns
                        // only after queued higher-priority work such as rendering has run, which
                        // lets the bar repaint while the loop still holds the thread.
                        progressBar1.Dispatcher.Invoke(updatePbDelegate, System.Windows.Threading.DispatcherPriority.Background, new object[] { System.Windows.Controls.ProgressBar.ValueProperty, dProgressValue });
                    }
                }
            }
            catch (Exception ex)
            {
                // One failing photo ends the whole run; photos saved and logged before it stay
                // changed, and the bar is left where it stopped.
                System.Windows.MessageBox.Show("Error" + ex.ToString());
                this.tbProgressbar.Text = "An error stopped the run; only the photos before it were changed.";
                return;
            }

            // Reached only when no photo failed.
            progressBar1.Value = fi.Length;
            this.tbProgressbar.Text = "The date and time of the photo has been changed.";
        }


        private void btClose_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Application.Current.Shutdown();
        }

        /// <summary>
        /// This handler does nothing, so closing is never cancelled.
        /// </summary>
        private void wndMain_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }

        /// <summary>
        /// A cleared picker is ignored, so dNewTaken_DateTime keeps the last date chosen.
        /// </summary>
        private void dtpNewTaken_DateTime_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (this.dtpNewTaken_DateTime.Value.HasValue)
            {
                dNewTaken_DateTime = this.dtpNewTaken_DateTime.Value.Value;
            }
        }
    }
}
