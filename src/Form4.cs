/*
 * A borderless 300x184 dialog shown after a download finishes, with a top bar and icon, a message,
 * and one custom-painted red button. Mouse handlers set hover and pressed flags and call
 * Invalidate, and Button1_Paint reads those flags to pick its gradient colours. Clicking the
 * button builds the launcher path from the game folder and the selected game's launcher name held
 * in Global. If that file exists, the click creates a desktop shortcut to it and starts it through
 * the shell with the runas verb. The process then exits in either case.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Drawing.Drawing2D;
using System.IO;
using WindowsFormsApp1.entity;

namespace WindowsFormsApp1
{
    public  partial class Form4 : Form
    {
        public Form4()
        {
            // This has to run first because it creates button1, which the constructor restyles
            // below. The form's size and text and the button's size, position and text set by the
            // designer are all replaced here.
            InitializeComponent();
            this.Text = "下载游戏";
            // With no border there is no system title bar or close box; topBanner1 only draws a
            // coloured strip with the icon.
            FormBorderStyle = FormBorderStyle.None;
            Size = new System.Drawing.Size(300, 184);
            StartPosition = FormStartPosition.CenterScreen;
            this.BackColor = System.Drawing.Color.FromArgb(16, 17, 25);

            // 顶部遮罩
            topBanner1 = new Panel
            {
                Size = new Size(300, 35),
                Location = new Point(0, 0),
                BackColor = Color.FromArgb(29, 30, 45),
            };

            // 左上角图标
            var iconBox = new Panel
            {
                Size = new Size(24, 24),
                Location = new Point(8, 8),
                BackgroundImage = Properties.Resources.图标,
                BackColor = Color.Transparent,
            };
            topBanner1.Controls.Add(iconBox);
            this.Controls.Add(topBanner1);
            // The label sits at a fixed point in the 300-pixel-wide form and is sized to its text.
            var desclabel = new System.Windows.Forms.Label
            {
                Text = "下载成功，是否立即安装？",
                Font = new System.Drawing.Font("微软雅黑", 12, FontStyle.Bold),
                ForeColor = System.Drawing.Color.White,
                Location = new System.Drawing.Point(55, 81),  // 左侧位置
                AutoSize = true
            };
            this.Controls.Add(desclabel);
            // Flat style with a zero border leaves nothing of the default look showing once
            // Button1_Paint has filled the button. That handler also draws the Text set here
            // itself.
            button1.FlatStyle = FlatStyle.Flat;
            button1.FlatAppearance.BorderSize = 0;
            button1.BackColor = Color.Transparent;
            button1.ForeColor = Color.White;
            button1.Font = new Font("微软雅黑", 12, FontStyle.Bold);
            button1.Cursor = Cursors.Hand;
            button1.Size = new Size(120, 28);
            button1.Location = new Point(90, 130);
            button1.Text = "开始游戏";
            button1.Paint += Button1_Paint;
            // Each mouse handler changes a flag and then invalidates the button, so Paint runs
            // again with the new colours.
            button1.MouseEnter += (s, e) =>
            {
                isButtonHovered = true;
                button1.Invalidate();
            };
            // Leaving the button also clears the pressed flag, so a press that is dragged off the
            // button does not keep the darker colours.
            button1.MouseLeave += (s, e) =>
            {
                isButtonHovered = false;
                isButtonPressed = false;
                button1.Invalidate();
            };
            button1.MouseDown += (s, e) =>
            {
                isButtonPressed = true;
                button1.Invalidate();
            };
            button1.MouseUp += (s, e) =>
            {
                isButtonPressed = false;
                button1.Invalidate();
            };
        }
    
        /// <summary>
        /// These flags are shared by the four mouse handlers and read only by Button1_Paint.
        /// </summary>
        private bool isButtonHovered = false;
        private bool isButtonPressed = false;
        private Panel topBanner1;

        private void Button1_Paint(object sender, PaintEventArgs e)
        {
            var btn = sender as Button;
            var g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;

            var rect = new Rectangle(0, 0, btn.Width, btn.Height);
            // The pressed state wins over hover. Pressed fades from 100,20,20 to 150,30,30; hover
            // from 180,40,40 to 220,60,60; otherwise from 150,30,30 to 200,50,50. Each gradient
            // runs from top to bottom.
            using (var brush = new LinearGradientBrush(rect,
                isButtonPressed ? Color.FromArgb(100, 20, 20) :
                    isButtonHovered ? Color.FromArgb(180, 40, 40) :
                    Color.FromArgb(150, 30, 30),
                isButtonPressed ? Color.FromArgb(150, 30, 30) :
                    isButtonHovered ? Color.FromArgb(220, 60, 60) :
                    Color.FromArgb(200, 50, 50),
                LinearGradientMode.Vertical))
            {
                using (var path = new GraphicsPath())
                {
                    // A radius of 2 gives 4-pixel corner arcs, built in the same clockwise order
                    // as the card border in GameVersionItem.
                    int radius = 2;
                    path.AddArc(rect.X, rect.Y, radius * 2, radius * 2, 180, 90);
                    path.AddArc(rect.Right - radius * 2, rect.Y, radius * 2, radius * 2, 270, 90);
                    path.AddArc(rect.Right - radius * 2, rect.Bottom - radius * 2, radius * 2, radius * 2, 0, 90);
                    path.AddArc(rect.X, rect.Bottom - radius * 2, radius * 2, radius * 2, 90, 90);
                    path.CloseFigure();

                    g.FillPath(brush, path);

                    using (var borderPen = new Pen(Color.FromArgb(100, 0, 0), 2))
                    {
                        g.DrawPath(borderPen, path);
                    }
                }
            }

            // This draws a 1-pixel white line at y = 1 with alpha 80 of 255, from x = 2 to Width −
            // 3, over the top of the fill as a highlight.
            using (var reflectionPen = new Pen(Color.FromArgb(80, 255, 255, 255), 1))
            {
                g.DrawLine(reflectionPen, 2, 1, btn.Width - 3, 1);
            }

            // The text is drawn last so it sits above the fill, border and highlight, centred in
            // the full button rectangle.
            TextRenderer.DrawText(g, btn.Text, btn.Font, rect, btn.ForeColor,
                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
        }

        private void button1_Click(object sender, EventArgs e)
        {
            // Path.Combine joins the game folder and the launcher name. For example, a folder
            // D:\Games\X and a launcher bin\game.exe give D:\Games\X\bin\game.exe. If the launcher
            // name is an absolute path, Combine returns it alone.
            var exepath = Path.Combine(Global.Initialize().gamePath, Global.Initialize().GameDetailChooseNow.Launcher);
            LogHelp.Info(exepath);
            if (File.Exists(exepath))
            {
                // The launcher's file name is also used as the shortcut name. A launcher
                // bin\game.exe becomes game.exe.lnk on the desktop.
                CreateDesktopShortcut(exepath,Path.GetFileName(exepath));
                StartExternalExe(exepath);

            }

            // This runs whether or not the file was found and ends the whole process, including
            // any other open forms. A game already started by Process.Start is a separate process
            // and keeps running.
            Environment.Exit(0);
        }


        ///反射
        public static void CreateDesktopShortcut(string targetPath, string shortcutName)
        {
            try
            {
                LogHelp.Info($"准备创建桌面快捷方式：{targetPath}..{shortcutName}");
                if (!File.Exists(targetPath))
                {
                    throw new FileNotFoundException("目标文件不存在");
                }
                // 确保快捷方式有.lnk扩展名
                if (!shortcutName.EndsWith(".lnk"))
                {
                    // The check means a name that already ends in .lnk is not given a second
                    // extension.
                    shortcutName += ".lnk";
                }
                // 获取桌面路径
                string desktopPath = System.IO.Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
                    shortcutName);

                // GetTypeFromProgID resolves the registered COM class, and CreateInstance creates
                // the shell object that the calls below go through.
                Type shellType = Type.GetTypeFromProgID("WScript.Shell");
                object shell = Activator.CreateInstance(shellType);

                // 创建快捷方式
                object shortcut = shellType.InvokeMember("CreateShortcut",
                    BindingFlags.InvokeMethod, null, shell, new object[] { desktopPath });

                // 设置快捷方式属性
                shortcut.GetType().InvokeMember("TargetPath",
                    BindingFlags.SetProperty, null, shortcut, new object[] { targetPath });
                // Setting the working directory to the target's folder makes the shortcut start
                // the game from its own directory, as StartExternalExe does.
                shortcut.GetType().InvokeMember("WorkingDirectory",
                    BindingFlags.SetProperty, null, shortcut,
                    new object[] { System.IO.Path.GetDirectoryName(targetPath) });

                // 保存快捷方式
                shortcut.GetType().InvokeMember("Save",
                    BindingFlags.InvokeMethod, null, shortcut, null);

                // 释放COM对象
                System.Runtime.InteropServices.Marshal.ReleaseComObject(shortcut);
                System.Runtime.InteropServices.Marshal.ReleaseComObject(shell);


            }
            catch (Exception ex)
            {
                LogHelp.Error(ex.Message);
            }
        }


        //动态语言
        public static void CreateDesktopShortcut2(string targetPath, string shortcutName)
        {
            try
            {
                LogHelp.Info($"准备创建桌面快捷方式：{targetPath}..{shortcutName}");
                // 检查目标文件是否存在
                if (!File.Exists(targetPath))
                {
                    throw new FileNotFoundException("目标文件不存在");
                }
                // 确保快捷方式有.lnk扩展名
                if (!shortcutName.EndsWith(".lnk"))
                {
                    shortcutName += ".lnk";
                }
                // 获取桌面路径
                string desktopPath = System.IO.Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
                    shortcutName);
                // 创建Shell对象
                dynamic shell = Activator.CreateInstance(Type.GetTypeFromProgID("WScript.Shell"));

                // 创建快捷方式
                dynamic shortcut = shell.CreateShortcut(desktopPath);
                shortcut.TargetPath = targetPath;
                shortcut.WorkingDirectory = System.IO.Path.GetDirectoryName(targetPath);

                // 保存快捷方式
                shortcut.Save();

                // 释放COM对象
                System.Runtime.InteropServices.Marshal.FinalReleaseComObject(shortcut);
                System.Runtime.InteropServices.Marshal.FinalReleaseComObject(shell);
            }
            catch (Exception ex)
            {
                LogHelp.Error(ex.Message);
            }
        }


        /// <summary>
        /// 启动外部EXE程序
        /// </summary>
        /// <param name="exePath">EXE文件路径</param>
        /// <param name="arguments">启动参数</param>
        private void StartExternalExe(string exePath, string arguments = "")
        {
            try
            {
                LogHelp.Info($"准备启动游戏：{exePath}..{arguments}");
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                {
                    FileName = exePath,
                    Arguments = arguments,
                    UseShellExecute = true,
                    Verb = "runas",
                    WorkingDirectory = System.IO.Path.GetDirectoryName(exePath)
                });
            }
            catch (Exception ex)
            {
                MessageBox.Show("启动程序失败: " + ex.Message, "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
