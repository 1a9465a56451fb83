/*
 * Defines two borderless windows of the storefront that share state through the object returned by
 * Global.Initialize(). Form2 fetches game details from the server, stores the list in gameDetail
 * and lays it out as scrollable cards; a card click records GameDetailChooseNow. Form3 reads both
 * fields: it lists the stored editions and builds one payment button per channel in
 * Global.Initialize().pdm. Choosing a channel asks the server for a price and a payment QR code,
 * then a background task polls the order until its status is 3 and marshals onto the UI thread to
 * open Progress2 with the download URL. Both forms are dragged by a top panel and end the process
 * when closed.
 */
#region Using Directives
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;

using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.Win32;
using Newtonsoft.Json;

using WindowsFormsApp1.entity;
using File = System.IO.File;
using Timer = System.Windows.Forms.Timer;
using Point = System.Drawing.Point;
#endregion

namespace WindowsFormsApp1
{
    public static class Program
    {
        /// <summary>
        /// Loads the shared state, then runs the store window.
        /// </summary>
        [STAThread]
        public static void Main()
        {
            Global.Initialize();
            Application.Run(new Form2());
        }
    }

    /// <summary>
    /// Card list window: a fixed 44 px title bar (panel1) over a clipped container whose inner
    /// content panel is shifted vertically by a custom scrollbar.
    /// </summary>
    public class Form2 : Form
    {
        private Panel containerPanel;
        /// <summary>
        /// Taller than its container when there are many cards; scrolling moves this panel to a
        /// negative Y inside containerPanel, which clips it.
        /// </summary>
        private Panel contentPanel;           // Panel for holding and scrolling cards
        private CustomScrollBar customScrollBar;
        /// <summary>
        /// Mirrors the CardControl children of contentPanel; LoadCards clears both together so they
        /// stay in step.
        /// </summary>
        private List<CardControl> cards;
        /// <summary>
        /// Height in pixels of all card rows plus padding, computed by LoadCards and compared
        /// against the 451 px viewport.
        /// </summary>
        private int totalContentHeight;

        /// <summary>
        /// Negated cursor offset within the title bar at mouse-down, added to the screen cursor
        /// position while dragging.
        /// </summary>
        private Point mousePosition;
        private bool isDragging;

        private System.ComponentModel.IContainer components;
        private Panel panel1;
        private Panel panel2;
        private Label label1;
        private UserControl1 userControl11;

        public Form2()
        {
            try
            {
                // Must run before InitializeCardLayout, which adds the close button to panel1, a
                // panel created here.
                InitializeComponent();
                InitializeCardLayout();
                Text = "下载游戏";
                var result = ApiDomain.I().GetGameDetails();
                List<GameDetail> gameDetailList = null;
                // On a failed response the form stays open with no cards; exceptions are only
                // logged by message, so a thrown network error also leaves an empty list.
                if (result.Success)
                {
                    // Stored globally because Form3.LoadGameVersions later builds its edition list
                    // from this same field.
                    Global.Initialize().gameDetail = gameDetailList = result.Data;
                    LoadCards(gameDetailList);
                }
            }
            catch (Exception exception)
            {
                LogHelp.Error(exception.Message);
            }
        }

        private void InitializeCardLayout()
        {
            // Remove existing UserControl1 to replace with card layout
            if (Controls.Contains(userControl11))
            {
                Controls.Remove(userControl11);
            }

            // Create the container panel for cards (below title bar)
            containerPanel = new Panel();
            // The container sits directly below panel1 and fills the rest of the 660x495 client
            // area.
            containerPanel.Location = new Point(0, 44); // 44 = titlebar height
            containerPanel.Size = new Size(660, 451); // 495 - 44 = 451
            containerPanel.BackColor = Color.FromArgb(35, 35, 40);

            // Create content panel (will be used for scrolling)
            contentPanel = new Panel();
            contentPanel.Location = new Point(0, 0);
            // Narrower than the container so the 12 px scrollbar at x=645 does not overlap the
            // cards.
            contentPanel.Size = new Size(630, 451);
            contentPanel.BackColor = Color.Transparent;

            // Create custom scrollbar (on the right side)
            customScrollBar = new CustomScrollBar();
            customScrollBar.Location = new Point(645, 0);
            customScrollBar.Size = new Size(12, 451);
            // Scrolling is driven only through this event: any change to customScrollBar.Value,
            // from dragging or from OnMouseWheel, repositions contentPanel.
            customScrollBar.ValueChanged += OnScrollValueChanged;

            // Add controls
            containerPanel.Controls.Add(contentPanel);
            containerPanel.Controls.Add(customScrollBar);
            Controls.Add(containerPanel);

            // Initialize cards list
            cards = new List<CardControl>();


            // Lets the form itself take focus.
            SetStyle(ControlStyles.Selectable, true);
            TabStop = true;
            
            // 添加关闭按钮
            Button closeButton = new Button();
            closeButton.Text = "×";
            closeButton.Font = new Font("Arial", 14, FontStyle.Bold);
            closeButton.ForeColor = Color.White;
            closeButton.BackColor = Color.Transparent;
            closeButton.FlatStyle = FlatStyle.Flat;
            closeButton.FlatAppearance.BorderSize = 0;
            closeButton.FlatAppearance.MouseOverBackColor = Color.FromArgb(50, 255, 255, 255);
            closeButton.Size = new Size(30, 30);
            closeButton.Location = new Point(620, 5);
            closeButton.Cursor = Cursors.Hand;
            // Application.Exit closes all forms instead of only this one.
            closeButton.Click += (s, e) => { Application.Exit(); };
            this.panel1.Controls.Add(closeButton);
            
        }

        /// <summary>
        /// Maps the scrollbar value directly to a pixel offset, e.g. Value 100 moves contentPanel
        /// to (0,-100), so the card at y=192 shows at y=92 in the viewport.
        /// </summary>
        private void OnScrollValueChanged(object sender, EventArgs e)
        {
            // 使用CustomScrollBar的Value更新contentPanel位置
            int scrollValue = customScrollBar.Value;
            contentPanel.Location = new Point(0, -scrollValue);
        }

        /// <summary>
        /// Rebuilds every card from the list; despite the null default, the list must be non-null
        /// because its Count is read unconditionally. Images are fetched synchronously, one HTTP
        /// request per card, on the calling thread.
        /// </summary>
        public void LoadCards(List<GameDetail> cardDataList = null)
        {
            contentPanel.Controls.Clear();
            cards.Clear();

            // 每行2个卡片，页面自适应
            const int cardWidth = 300;
            const int cardHeight = 162;
            const int spacing = 15;

            for (int i = 0; i < cardDataList.Count; i++)
            {
                var cardData = cardDataList[i];
                CardControl card = new CardControl();
                card.Title = cardData.Title;
                card.Description = cardData.Description;
                // A tooltip shows the full description, which may not fit the card's description
                // label.
                ToolTip toolTip = new ToolTip() { ShowAlways = true };
                toolTip.SetToolTip(card.lblDesc,cardData.Description); 

                card.ButtonText = "立即安装";
                // The image is downloaded now rather than lazily, so slow image URLs delay
                // construction of the form.
                card.GameImage = Global.Initialize().LoadByHttpWebRequest(cardData.ImageUrl);

                // 设置按钮点击事件
                card.ButtonClick += (s, e) =>
                {
                    // Recorded globally so Form3's payment flow and the download step know which
                    // game's Key to request.
                    Global.Initialize().GameDetailChooseNow = cardData;
                    if (Global.Initialize().buyed)
                    {
                        //跳转下载
                        Task.Factory.StartNew(() =>
                        {
                            // InvokeRequired on a pool thread becomes true once the form's handle
                            // exists; polling every 50 ms holds off BeginInvoke until then.
                            do
                            {
                                Thread.Sleep(50);
                                //wait
                            } while (!InvokeRequired);
                            BeginInvoke(new Action(delegate ()
                            {
                                Thread.Sleep(50);
                                // Runs on the UI thread, so the server call for the download URL
                                // blocks the window until it returns.
                                var gameUrl = ApiDomain.I().GetGameUrl(Global.Initialize().GameDetailChooseNow.Key);
                                Progress2 progress2 = new Progress2(gameUrl.Data.Url);
                                Hide();
                                progress2.Show();
                            }));
                        });
                    }
                    else
                    {
                        // Not yet owned: the payment window Form3 takes over and this window is
                        // only hidden, so its OnClosed does not fire.
                        Form3 form = new Form3();
                        form.Show();
                        this.Hide();
                    }
                    
                };

                // 计算每行放2个卡片，页面自适应
                int col = i % 2;
                int row = i / 2;
                int x = col * (cardWidth + spacing);
                int y = row * (cardHeight + spacing) + spacing;

                card.Location = new Point(x, y);
                contentPanel.Controls.Add(card);
                cards.Add(card);
            }

            // Calculate total content height
            int totalRows = (int)Math.Ceiling(cardDataList.Count / 2.0);
            totalContentHeight = totalRows * (cardHeight + spacing) + spacing;

            // Update content panel height
            contentPanel.Height = Math.Max(totalContentHeight, 451);

            // Show scrollbar if needed
            if (totalContentHeight > 451)
            {
                customScrollBar.Visible = true;
                // The range is the overflow plus 50 px of extra travel; with 546 px of content the
                // maximum is 546-451+50=145.
                customScrollBar.Maximum = totalContentHeight - 451 + 50;
                customScrollBar.Minimum = 0;
                // Resets to the top on every reload, which also fires ValueChanged and moves
                // contentPanel back to y=0.
                customScrollBar.Value = 0;
            }
            else
            {
                customScrollBar.Visible = false;
            }
        }

        // Handle mouse wheel for scrolling
        protected override void OnMouseWheel(MouseEventArgs e)
        {
            if (customScrollBar.Visible)
            {
                // One wheel notch (Delta 120) scrolls 30 px; integer division means partial deltas
                // below 120 scroll nothing. Subtracting makes a forward wheel turn reduce Value
                // and move content down.
                int delta = (e.Delta / 120) * 30; // Normalize scroll
                // Clamped to 0..Maximum so the content panel cannot move past either end.
                customScrollBar.Value = Math.Max(0, Math.Min(customScrollBar.Maximum, customScrollBar.Value - delta));
            }
            base.OnMouseWheel(e);
        }

        private void panel1_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                // The offset is taken relative to panel1; because panel1 is docked at the form's
                // top-left, it equals the offset within the form.
                mousePosition = new System.Drawing.Point(-e.X, -e.Y);
                isDragging = true;
            }
        }

        private void panel1_MouseMove(object sender, MouseEventArgs e)
        {
            if (isDragging)
            {
                System.Drawing.Point currentPosition = Control.MousePosition;
                currentPosition.Offset(mousePosition.X, mousePosition.Y);
                // E.g. a press at (100,20) with the cursor later at screen (500,300) puts the form
                // at (400,280), keeping the grab point under the cursor.
                Location = currentPosition;
            }
        }

        private void panel1_MouseUp(object sender, MouseEventArgs e)
        {
            if (isDragging)
            {
                isDragging = false;
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // Ends the whole process, including any Progress window opened from this form, once
            // the form is closed.
            Environment.Exit(0);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the title bar: panel1 is docked at the top, 44 px tall, with an icon panel and a
        /// title label, and it carries the drag handlers.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form2));
            this.panel1 = new Panel();
            this.label1 = new Label();
            this.panel2 = new Panel();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.BackColor = Color.FromArgb(28, 29, 37);
            this.panel1.Controls.Add(this.label1);
            this.panel1.Controls.Add(this.panel2);
            this.panel1.Dock = DockStyle.Top;
            this.panel1.Location = new Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(660, 44);
            this.panel1.TabIndex = 0;
            this.panel1.MouseDown += new MouseEventHandler(this.panel1_MouseDown);
            this.panel1.MouseMove += new MouseEventHandler(this.panel1_MouseMove);
            this.panel1.MouseUp += new MouseEventHandler(this.panel1_MouseUp);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new Font("微软雅黑", 15.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            this.label1.ForeColor = Color.White;
            this.label1.Location = new Point(40, 10);
            this.label1.Name = "label1";
            this.label1.Size = new Size(96, 28);
            this.label1.TabIndex = 1;
            this.label1.Text = "红警下载";
            // 
            // panel2
            // 
            this.panel2.BackgroundImage = ((Image)(resources.GetObject("panel2.BackgroundImage")));
            this.panel2.Location = new Point(10, 10);
            this.panel2.Name = "panel2";
            this.panel2.Size = new Size(24, 24);
            this.panel2.TabIndex = 0;
            // 
            // Form2
            // 
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.FromArgb(16, 17, 25);
            this.ClientSize = new Size(660, 495);
            this.Controls.Add(this.panel1);
            this.FormBorderStyle = FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Form2";
            this.ShowIcon = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Form2";
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);
        }
    }

    /// <summary>
    /// Payment window: a banner, a price bar with a countdown, the edition list on the left and a
    /// QR code with payment channel buttons on the right.
    /// </summary>
    public class Form3 : Form
    {
        private Panel topBanner1;
        private Panel topBanner;
        private Panel mainPanel;
        private Panel leftPanel;
        private Panel rightPanel;
        private List<GameVersionItem> gameItems;
        private Label priceLabel, payInfo;
        private Label originalPrice;
        /// <summary>
        /// Counts down from 1800 seconds; only the displayed label depends on it, the price shown
        /// does not change when it reaches zero.
        /// </summary>
        private int remainingSeconds = 30 * 60; // 30分钟倒计时
        private Panel qrPanel;
        /// <summary>
        /// Shared between the UI thread and the polling task: the poll loop runs while this is
        /// true, and StartPaying sets it only after a goods price is found.
        /// </summary>
        private volatile bool paying = false;
        /// <summary>
        /// Counts the StartPaying calls that set paying; a loop whose round is no longer the latest
        /// ends at its next check.
        /// </summary>
        private volatile int payRound;
        private Label scanHint;
        private Timer countdownTimer;
        private Label countdown;
        private Point mousePosition;
        private bool isDragging;
        private System.ComponentModel.IContainer components;

        public Form3()
        {
            // SetupUI creates the panels and, when channels exist, already calls StartPaying for
            // the first one, so server requests happen inside the constructor. LoadGameVersions
            // then requires Global.Initialize().gameDetail to be non-null.
            InitializeComponent();
            Text = "下载游戏";
            SetupUI();
            LoadGameVersions();
        }

        private void SetupUI()
        {
            // 基础窗体设置
            FormBorderStyle = FormBorderStyle.None;
            // Heights stack to fill this size: 35 px title strip, 155 px banner, 290 px main
            // panel, total 480.
            Size = new Size(655, 480);
            StartPosition = FormStartPosition.CenterScreen;
            BackColor = Color.FromArgb(16, 17, 25);

            // 顶部Banner
            topBanner1 = new Panel();
            topBanner1.Size = new Size(655, 35);
            topBanner1.Location = new Point(0, 0);

            topBanner = new Panel();
            topBanner.Size = new Size(655, 155);
            topBanner.Location = new Point(0, 35);
            topBanner.BackgroundImageLayout = ImageLayout.Stretch;
            // If the banner resource cannot be loaded, a horizontal gradient is painted instead on
            // every Paint.
            try
            {
                topBanner.BackgroundImage = WindowsFormsApp1.Properties.Resources.背景2;
            }
            catch
            {
                topBanner.Paint += (s, e) =>
                {
                    using (LinearGradientBrush brush = new LinearGradientBrush(
                        topBanner.ClientRectangle,
                        Color.FromArgb(80, 40, 20),
                        Color.FromArgb(200, 100, 50),
                        LinearGradientMode.Horizontal))
                    {
                        e.Graphics.FillRectangle(brush, topBanner.ClientRectangle);
                    }
                };
            }

            // 添加标题栏拖动功能
            topBanner1.MouseDown += TopBanner_MouseDown;
            topBanner1.MouseMove += TopBanner_MouseMove;
            topBanner1.MouseUp += TopBanner_MouseUp;

            topBanner1.BackColor = Color.FromArgb(20, 20, 20);
            topBanner.BackColor = Color.Transparent;

            // 左上角图标
            var iconBox = new Panel();
            iconBox.Size = new Size(24, 24);
            iconBox.Location = new Point(8, 8);
            iconBox.BackgroundImage = WindowsFormsApp1.Properties.Resources.图标;
            iconBox.BackColor = Color.Transparent;
            topBanner1.Controls.Add(iconBox);

            this.Controls.Add(topBanner);
            this.Controls.Add(topBanner1);
            // 关闭按钮
            var closeBtn = new Button();
            closeBtn.Text = "×";
            closeBtn.Font = new Font("Arial", 14, FontStyle.Bold);
            closeBtn.ForeColor = Color.White;
            closeBtn.BackColor = Color.Transparent;
            closeBtn.FlatStyle = FlatStyle.Flat;
            closeBtn.FlatAppearance.BorderSize = 0;
            closeBtn.FlatAppearance.MouseOverBackColor = Color.FromArgb(50, 255, 255, 255);
            closeBtn.Size = new Size(30, 30);
            closeBtn.Location = new Point(620, 5);
            closeBtn.Cursor = Cursors.Hand;
            closeBtn.Click += CloseBtn_Click;
            topBanner1.Controls.Add(closeBtn);

            // 主操作区
            mainPanel = new Panel();
            mainPanel.Size = new Size(655, 290);
            mainPanel.Location = new Point(0, 190); // 35 + 155 = 190
            mainPanel.BackColor = Color.Black;
            this.Controls.Add(mainPanel);

            // 价格区横幅（整体区域）
            var priceBar = new Panel();
            priceBar.Size = new Size(655, 40);
            priceBar.Location = new Point(0, 0);
            priceBar.BackColor = Color.FromArgb(20, 20, 20);

            priceLabel = new Label();
            priceLabel.Text = "限时活动: 29.00元";
            priceLabel.Font = new Font("微软雅黑", 11, FontStyle.Bold);
            priceLabel.ForeColor = Color.FromArgb(255, 50, 50);
            priceLabel.Location = new Point(10, 10);
            priceLabel.AutoSize = true;
            priceBar.Controls.Add(priceLabel);

            originalPrice = new Label();
            originalPrice.Text = "原价: 158元 已省 129元";
            originalPrice.Font = new Font("微软雅黑", 9);
            originalPrice.ForeColor = Color.FromArgb(100, 200, 100);
            originalPrice.Location = new Point(150, 12);
            originalPrice.AutoSize = true;
            priceBar.Controls.Add(originalPrice);

            countdown = new Label();
            countdown.Text = "优惠活动倒计时:00:30:00 ";
            countdown.Font = new Font("微软雅黑", 9);
            countdown.ForeColor = Color.White;
            countdown.Location = new Point(325, 12);
            countdown.AutoSize = true;
            priceBar.Controls.Add(countdown);

            mainPanel.Controls.Add(priceBar);

            // 左侧区域（游戏图标选择区）
            leftPanel = new Panel();
            leftPanel.Size = new Size(320, 250);
            leftPanel.Location = new Point(0, 40);
            leftPanel.BackColor = Color.Black;
            mainPanel.Controls.Add(leftPanel);

            // 居左面板标题
            var leftTitle = new Label();
            leftTitle.Text = "包含游戏版本:";
            leftTitle.Font = new Font("微软雅黑", 9);
            leftTitle.ForeColor = Color.FromArgb(180, 180, 180);
            leftTitle.Location = new Point(10, 5);
            leftTitle.AutoSize = true;
            leftPanel.Controls.Add(leftTitle);

            // 右侧区域（扫码区）
            rightPanel = new Panel();
            rightPanel.Size = new Size(335, 250);
            rightPanel.Location = new Point(320, 40);
            rightPanel.BackColor = Color.Black;
            mainPanel.Controls.Add(rightPanel);

            // 居右面板标题
            var rightTitle = new Label();
            rightTitle.Text = "扫码付款:";
            rightTitle.Font = new Font("微软雅黑", 9);
            rightTitle.ForeColor = Color.FromArgb(180, 180, 180);
            rightTitle.Location = new Point(10, 5);
            rightTitle.AutoSize = true;
            rightPanel.Controls.Add(rightTitle);

            // 二维码区域
            qrPanel = new Panel();
            qrPanel.Size = new Size(150, 150);
            qrPanel.Location = new Point(10, 30);
            qrPanel.BackColor = Color.White;
            // Initial QR image shown until StartPaying replaces it with the server's QrUrl.
            qrPanel.BackgroundImage = Global.Initialize().GenerateQrCode("http://www.baidu.com", 150, 150);
            rightPanel.Controls.Add(qrPanel);

            // 扫码提示
            scanHint = new Label();
            scanHint.Text = "请使用 微信 扫码";
            scanHint.Font = new Font("微软雅黑", 8);
            scanHint.ForeColor = Color.FromArgb(100, 100, 100);
            scanHint.Location = new Point(30, 190);
            scanHint.AutoSize = true;
            rightPanel.Controls.Add(scanHint);

            payInfo = new Label();
            payInfo.Text = "应付金额: ￥29.00元" + "\n" + "永久激活 (原价158元" + "\n" + "优惠券限时半价)";
            payInfo.Font = new Font("微软雅黑", 9);
            payInfo.ForeColor = Color.FromArgb(200, 200, 200);
            payInfo.Location = new Point(180, 40);
            payInfo.AutoSize = true;
            rightPanel.Controls.Add(payInfo);

            // With no payment model loaded no channel buttons are created and StartPaying is never
            // called, leaving the default labels.
            if (Global.Initialize().pdm != null)
            {
                var i = 0;
                foreach (var item in Global.Initialize().pdm.Channels)
                {
                    // 支付方式按钮
                    var channelBtn = new Button();
                    channelBtn.Text = item.Name;
                    channelBtn.Font = new Font("微软雅黑", 10);
                    channelBtn.ForeColor = Color.White;
                    channelBtn.BackColor = Color.Transparent; // 设置为透明背景
                    channelBtn.Size = new Size(123, 30);
                    // Buttons stack downward 40 px apart from y=100: the first at 100, the second
                    // at 140.
                    channelBtn.Location = new Point(180, i * 40 + 100);
                    channelBtn.Cursor = Cursors.Hand;
                    // Each channel icon is downloaded synchronously and scaled into a 20x16
                    // bitmap.
                    channelBtn.Image = new Bitmap(Global.Initialize().LoadByHttpWebRequest(item.Icon), new Size(20, 16));
                    channelBtn.ImageAlign = ContentAlignment.MiddleLeft;

                    channelBtn.TextAlign = ContentAlignment.MiddleRight;
                    channelBtn.Padding = new Padding(5, 0, 5, 0);
                    channelBtn.FlatStyle = FlatStyle.Flat;
                    channelBtn.FlatAppearance.BorderSize = 1;
                    channelBtn.FlatAppearance.BorderColor = Color.FromArgb(100, 100, 100);
                    channelBtn.FlatAppearance.MouseOverBackColor = Color.Transparent;
                    channelBtn.FlatAppearance.MouseDownBackColor = Color.Transparent;
                    channelBtn.Click += (s, e) =>
                    {
                        // Clears the flag the polling task checks on each pass before a new order
                        // is started for the chosen channel.
                        paying = false;
                        Thread.Sleep(200);
                        // Only buttons inside rightPanel are reset, which are the channel buttons;
                        // the close button lives in topBanner1 and is untouched.
                        foreach (Control control in rightPanel.Controls)
                        {
                            Button button = control as Button;
                            if (button != null && button != s)
                            {
                                button.FlatAppearance.BorderColor = Color.FromArgb(100, 100, 100);
                            }
                        }

                        channelBtn.FlatAppearance.BorderColor = Color.FromArgb(200, 49, 49);
                        StartPaying(item);
                    };
                    rightPanel.Controls.Add(channelBtn);
                    // The first channel is preselected and its order is started immediately while
                    // the form is being built.
                    if (i == 0)
                    {
                        channelBtn.FlatAppearance.BorderColor = Color.FromArgb(200, 49, 49);

                        StartPaying(item);
                    }

                    i++;
                }
            }
            // 创建倒计时计时器
            countdownTimer = new Timer();
            // One tick per second drives the countdown label; Tick runs on the UI thread, so it
            // may update the label directly.
            countdownTimer.Interval = 1000; // 每秒更新一次
            countdownTimer.Tick += CountdownTimer_Tick;
            countdownTimer.Start();
        }

        private void CloseBtn_Click(object sender, EventArgs e)
        {
            // Clearing the flag makes the polling task exit on its next check; the form is hidden
            // only if Form5 returns OK.
            paying = false;
            Form5 form = new Form5();
            form.ShowDialog();
            if (form.DialogResult == DialogResult.OK)
            {
                this.Hide();
            }
        }
        /// <summary>
        /// Starts an order for one payment channel: reads the goods price for the channel's
        /// currency, updates the price labels, requests a payment QR code, then polls the order in
        /// the background. Returns early, after updating only the hint, when the channel has no
        /// PayChannel.
        /// </summary>
        public void StartPaying(PaymentDataModel.ChannelData item)
        {
            scanHint.Text = $"请使用 {item.Name} 扫码";
            if (string.IsNullOrEmpty(item.PayChannel))
            {
                return;
            }
            var result = ApiDomain.I().GetInstaller(item.Currency);
            if (result.Success)
            {
                // An empty goods list leaves paying and the QR image unchanged, so no polling
                // starts.
                if (result.Data.Count > 0)
                {
                    paying = true;
                    var round = ++payRound;
                    priceLabel.Text = $"限时活动: {result.Data[0].Price}元";
                    // The saving is formatted with two decimals, e.g. ExchangePrice 158 and Price
                    // 29 display as 129.00.
                    originalPrice.Text = $"原价: {result.Data[0].ExchangePrice}元 已省 {(result.Data[0].ExchangePrice - result.Data[0].Price).ToString("0.00")}元";
                    payInfo.Text = $"应付金额: ￥{result.Data[0].Price}元\n永久激活 (原价{result.Data[0].ExchangePrice}元\n优惠券限时半价)";

                    // The order carries the first goods entry's id and price plus the machine
                    // information serialized as JSON.
                    var pay = ApiDomain.I().GetPayV2(new PayInfo2Arg(){PayChannel = item.PayChannel,Currency = item.Currency,MachineCode = JsonConvert.SerializeObject(MachineInfoUtil.I().GetMachineInfo()),GoodsId = result.Data[0].GoodsId,Price = result.Data[0].Price});
                    if (pay.Success)
                    {
                        //显示二维码
                        qrPanel.BackgroundImage =
                            Global.Initialize().GenerateQrCode(pay.Data.QrUrl, 150, 150); 
                        //循环轮循查询订单
                        Task.Factory.StartNew(() =>
                        {
                            // Polls GetInfoV2 roughly every 50 ms plus request time, for as long
                            // as paying stays true and no later StartPaying has begun a new round,
                            // independent of the countdown.
                            while (paying && round == payRound)
                            {
                                Thread.Sleep(50);
                                var res = ApiDomain.I().GetInfoV2(pay.Data.HashKey);
                                if (res.Success)
                                {
                                    // Only status value 3 leads to the download step; any other
                                    // status or failed response keeps the loop polling.
                                    if (res.Data.Status == 3)
                                    {
                                        // Same handshake as in Form2: waits until BeginInvoke can
                                        // post to this form's handle from the pool thread.
                                        do
                                        {
                                            Thread.Sleep(50);
                                            //wait
                                        } while (!InvokeRequired);
                                        BeginInvoke(new Action(delegate()
                                        {
                                            Thread.Sleep(50);
                                            // Requires GameDetailChooseNow to have been set by a
                                            // Form2 card click; its Key selects which game's
                                            // download URL is requested.
                                            var gameUrl = ApiDomain.I().GetGameUrl(Global.Initialize().GameDetailChooseNow.Key);
                                            Progress2 progress2 = new Progress2(gameUrl.Data.Url);
                                            Hide();
                                            progress2.Show();
                                        }));
                                        // Set on the polling thread right after posting, so the
                                        // loop ends even before the posted delegate has run.
                                        paying = false;
                                    }
                                }
                            }

                         
                        });
                    }


                }
            }
        }

        /// <summary>
        /// Decrements before displaying, so the first tick shows 29:59 and the hour field is always
        /// 00. At 1 second the tick shows 00:00; the following tick finds zero and stops the timer.
        /// </summary>
        private void CountdownTimer_Tick(object sender, EventArgs e)
        {
            if (remainingSeconds <= 0)
            {
                countdownTimer.Stop();
                return;
            }
            remainingSeconds--;
            int minutes = remainingSeconds / 60;
            int seconds = remainingSeconds % 60;
            countdown.Text = $"优惠活动倒计时：00:{minutes:D2}:{seconds:D2}";
        }



        // 加载游戏版本
        private void LoadGameVersions()
        {
            // Lays out one GameVersionItem per stored game detail in the left panel; the list must
            // have been filled by Form2 first.
            gameItems = new List<GameVersionItem>();
            var gameData = Global.Initialize().gameDetail;
            const int itemWidth = 145;
            const int itemHeight = 65;
            const int spacing = 10;
            const int countPerLine = 2;
            const int startY = 35;

            for (int i = 0; i < gameData.Count; i++)
            {
                GameVersionItem item = new GameVersionItem();
                item.GameName = gameData[i].Title;
                item.Size = new Size(itemWidth, itemHeight);

                // 高清图片处理
                item.IconBox.Image = Global.Initialize().LoadByHttpWebRequest(gameData[i].ImageUrl);
                item.IconBox.SizeMode = PictureBoxSizeMode.StretchImage;

                // 添加双缓冲优化渲染
                item.IconBox.Paint += (s, e) =>
                {
                    e.Graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                    e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                };

                // 每行显示2个，axis自适应
                int col = i % countPerLine;
                int row = i / countPerLine;
                int xPos = 10 + col * (itemWidth + spacing);
                int yPos = startY + row * (itemHeight + spacing);

                item.Location = new Point(xPos, yPos);
                ToolTip toolTip = new ToolTip() { ShowAlways = true };
                // The tooltip shows the full title, which may not fit the item's name label.
                toolTip.SetToolTip(item.nameLabel, gameData[i].Title);
                leftPanel.Controls.Add(item);
                gameItems.Add(item);
            }
        }

        // 高清图片转换函数
        private Image ResizeImageHighQuality(Image image, int width = 50, int height = 50)
        {
            Rectangle destRect = new Rectangle(0, 0, width, height);
            Bitmap destImage = new Bitmap(width, height);

            // Copies the source DPI so the result draws at the same physical size as the source.
            destImage.SetResolution(image.HorizontalResolution, image.VerticalResolution);

            using (Graphics graphics = Graphics.FromImage(destImage))
            {
                graphics.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceCopy;
                graphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                graphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;

                using (var wrapMode = new ImageAttributes())
                {
                    // Mirrored wrapping keeps bicubic sampling at the edges from blending in
                    // transparent pixels outside the source.
                    wrapMode.SetWrapMode(System.Drawing.Drawing2D.WrapMode.TileFlipXY);
                    graphics.DrawImage(image, destRect, 0, 0, image.Width, image.Height,
                        GraphicsUnit.Pixel, wrapMode);
                }
            }

            return destImage;
        }

        // 实现窗体拖动
        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                // Negated client offset of the press point; during a move it is added to the
                // screen cursor to place the form.
                mousePosition = new System.Drawing.Point(-e.X, -e.Y);
                isDragging = true;
            }
            base.OnMouseDown(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (isDragging)
            {
                System.Drawing.Point currentPosition = Control.MousePosition;
                currentPosition.Offset(mousePosition.X, mousePosition.Y);
                Location = currentPosition;
            }
            base.OnMouseMove(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            if (isDragging)
            {
                isDragging = false;
            }
            base.OnMouseUp(e);
        }

        // Banner拖动事件处理
        private void TopBanner_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                mousePosition = new System.Drawing.Point(-e.X, -e.Y);
                isDragging = true;
            }
        }

        private void TopBanner_MouseMove(object sender, MouseEventArgs e)
        {
            if (isDragging)
            {
                System.Drawing.Point currentPosition = Control.MousePosition;
                currentPosition.Offset(mousePosition.X, mousePosition.Y);
                Location = currentPosition;
            }
        }

        private void TopBanner_MouseUp(object sender, MouseEventArgs e)
        {
            if (isDragging)
            {
                isDragging = false;
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // Closing this form terminates the whole process, including Form2 if it is still
            // hidden.
            Environment.Exit(0);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Sets only basic form properties; SetupUI builds every visible control afterwards.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // Form3
            // 
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(655, 480);
            this.FormBorderStyle = FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Form3";
            this.ShowIcon = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Form3";
            this.ResumeLayout(false);
        }
    }
}
