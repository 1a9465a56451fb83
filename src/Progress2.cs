/*
 * A borderless download window: it fetches the game's zip from the given URL with a progress bar,
 * unzips it into Global.Initialize().gamePath, then opens Form4 and hides itself. A failed download
 * or unzip is logged and shown in the status text. The top bar drags the window and its close
 * button ends the program.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Net;
using System.Windows.Forms;
using ICSharpCode.SharpZipLib.Zip;

namespace WindowsFormsApp1
{
    public class Progress2 : Form
    {
        private ProgressBar progressBar;
        private Label statusLabel;
        /// <summary>
        /// Holds the press point inside the banner, negated; since the banner sits at the form's
        /// 0,0, adding it to the screen cursor gives the window's top-left: a press at 100,20 with
        /// the cursor at 600,400 moves the window to 500,380.
        /// </summary>
        private Point mousePosition;
        private bool isDragging;

        public Progress2(string url)
        {
            Text = "下载游戏";
            FormBorderStyle = FormBorderStyle.None;
            Size = new Size(400, 150);
            StartPosition = FormStartPosition.CenterScreen;
            BackColor = Color.FromArgb(16, 17, 25);

            var topBanner1 = new Panel
            {
                Size = new Size(400, 35),
                Location = new Point(0, 0),
                BackColor = Color.FromArgb(29, 30, 45),
            };
            topBanner1.Controls.Add(new Panel
            {
                Size = new Size(24, 24),
                Location = new Point(8, 8),
                BackgroundImage = Properties.Resources.图标,
                BackColor = Color.Transparent,
            });
            var closeBtn = new Button
            {
                Text = "×",
                Font = new Font("Arial", 14, FontStyle.Bold),
                ForeColor = Color.White,
                BackColor = Color.Transparent,
                FlatStyle = FlatStyle.Flat,
                Size = new Size(30, 30),
                Location = new Point(365, 3),
                Cursor = Cursors.Hand,
            };
            closeBtn.FlatAppearance.BorderSize = 0;
            // Application.Exit ends the whole program, not only this window, even in mid-download.
            closeBtn.Click += (s, e) => { Application.Exit(); };
            topBanner1.Controls.Add(closeBtn);
            topBanner1.MouseDown += (s, e) =>
            {
                if (e.Button == MouseButtons.Left)
                {
                    mousePosition = new Point(-e.X, -e.Y);
                    isDragging = true;
                }
            };
            topBanner1.MouseMove += (s, e) =>
            {
                if (isDragging)
                {
                    Point currentPosition = Control.MousePosition;
                    currentPosition.Offset(mousePosition.X, mousePosition.Y);
                    Location = currentPosition;
                }
            };
            topBanner1.MouseUp += (s, e) => { isDragging = false; };
            Controls.Add(topBanner1);

            progressBar = new ProgressBar { Location = new Point(20, 65), Size = new Size(360, 20) };
            Controls.Add(progressBar);
            statusLabel = new Label
            {
                Text = "正在下载...",
                Font = new Font("微软雅黑", 9),
                ForeColor = Color.White,
                Location = new Point(20, 100),
                AutoSize = true,
            };
            Controls.Add(statusLabel);

            // The download starts in the constructor, before the window is shown; the controls it
            // updates already exist at this point.
            Download(url);
        }

        private void Download(string url)
        {
            // GetTempFileName creates an empty file and returns its path; the download overwrites
            // it.
            var zipPath = Path.GetTempFileName();
            var client = new WebClient();
            // WebClient raises its async events through the synchronization context current at the
            // call, here the UI thread's, so these handlers may set controls directly.
            client.DownloadProgressChanged += (s, e) =>
            {
                progressBar.Value = e.ProgressPercentage;
                statusLabel.Text = $"正在下载 {e.ProgressPercentage}%";
            };
            // Install runs for every completion, and only e.Error tells it that the download
            // failed.
            client.DownloadFileCompleted += (s, e) => Install(zipPath, e);
            client.DownloadFileAsync(new Uri(url), zipPath);
        }

        private void Install(string zipPath, AsyncCompletedEventArgs e)
        {
            try
            {
                if (e.Error != null)
                {
                    // Rethrowing sends a failed download down the same log-and-show path as a
                    // failed unzip.
                    throw e.Error;
                }
                statusLabel.Text = "正在解压...";
                // CreateDirectory does nothing when the folder exists, and makes it the first time
                // before extracting.
                Directory.CreateDirectory(Global.Initialize().gamePath);
                new FastZip().ExtractZip(zipPath, Global.Initialize().gamePath, null);
                // The temp zip is deleted only after a good unzip; a failure leaves it in the temp
                // folder.
                File.Delete(zipPath);
                progressBar.Value = 100;
                new Form4().Show();
                // Hide, not Close, keeps this form alive after Form4 opens.
                Hide();
            }
            catch (Exception exception)
            {
                // Only the message is logged, not the stack trace.
                LogHelp.Error(exception.Message);
                statusLabel.Text = "下载失败: " + exception.Message;
            }
        }
    }
}
