/*
 * A borderless 600x330 payment dialog with a background image, sale and original price labels, a
 * QR code panel, a close button, and one button per payment channel listed in Global's pdm.
 * Building the form already starts a payment for the first channel. Clicking a channel stops the
 * current polling, moves the red highlight to that button and calls StartPaying. StartPaying
 * fetches the goods for the channel's currency, creates an order for the first item, shows its
 * prices and QR code, and starts a background loop that polls the order by its hash key while
 * paying is true. On status 3 it switches to the UI thread to hide this form, set DialogResult to
 * OK and show Progress2 with the game's download URL.
 */
using Newtonsoft.Json;
using System;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using WindowsFormsApp1.entity;

namespace WindowsFormsApp1
{
    public  partial class Form5 : Form
    {
        public Form5()
        {
            // The designer's 800x450 client size is replaced by the 600x330 size set below.
            InitializeComponent();
            this.Text = "下载游戏";
            FormBorderStyle = FormBorderStyle.None;
            Size = new System.Drawing.Size(600, 330);
            StartPosition = FormStartPosition.CenterScreen;
            AllowTransparency = true;
            this.BackColor = System.Drawing.Color.FromArgb(16, 17, 25);

            // 创建主Panel
            mainpanel = new Panel
            {
                Size = new System.Drawing.Size(600, 330),
                Location = new System.Drawing.Point(0, 0),
                BackgroundImage = Properties.Resources.bk,
                BackColor = Color.Transparent,
            };

            // 添加到窗体
            this.Controls.Add(mainpanel);
            // 右边Panel
            rightPanel = new Panel
            {
                Size = new System.Drawing.Size(250, 140),
                Location = new System.Drawing.Point(280, 140),
                BackColor = Color.Transparent,
            };

            // 添加到主Panel
            mainpanel.Controls.Add(rightPanel);


            // 在主Panel添加价格标签
            priceLabel = new System.Windows.Forms.Label
            {
                Text = "¥19",
                Font = new System.Drawing.Font("微软雅黑", 28, System.Drawing.FontStyle.Bold),
                ForeColor = System.Drawing.Color.FromArgb(254, 233, 144),  // 黄色文字
                Location = new System.Drawing.Point(150, 165),  // 左侧位置
                AutoSize = true,
                Visible = true
            };

            // 添加到主Panel
            mainpanel.Controls.Add(priceLabel);



            // 在主Panel添加原价标签
            originalPrice = new System.Windows.Forms.Label
            {
                Text = "¥28",
                Font = new System.Drawing.Font("微软雅黑", 10, System.Drawing.FontStyle.Strikeout),
                ForeColor = System.Drawing.Color.FromArgb(221, 168, 86),  // 黄色文字
                Location = new System.Drawing.Point(170, 225),  // 左侧位置
                AutoSize = true,
                Visible = true
            };

            // 添加到主Panel
            mainpanel.Controls.Add(originalPrice);
            // 创建二维码Panel
            qrPanel = new Panel
            {
                Size = new Size(105, 105),
                Location = new Point(10, 10),
                BackColor = Color.White,
                BackgroundImage = Global.Initialize().GenerateQrCode("http://www.baidu.com", 100, 100),
            };
            // The QR panel shares rightPanel with the channel buttons, so the click handler's loop
            // over rightPanel.Controls also meets it.
            rightPanel.Controls.Add(qrPanel);



            // 创建关闭按钮
            var closeBtn = new System.Windows.Forms.Button
            {
                Text = "×",
                Font = new System.Drawing.Font("Arial", 28, FontStyle.Bold),
                ForeColor = System.Drawing.Color.White,
                BackColor = System.Drawing.Color.Transparent,
                FlatStyle = System.Windows.Forms.FlatStyle.Flat,
                FlatAppearance = { BorderSize = 0, MouseOverBackColor = System.Drawing.Color.Transparent },
                Size = new System.Drawing.Size(40, 40),
                Location = new System.Drawing.Point(262, 285),
                Cursor = System.Windows.Forms.Cursors.Hand
            };
            // Application.Exit closes every open form, not just this dialog.
            // Under Mono, Application.Exit from this modal dialog ends only the dialog's loop and
            // Form3's OnClosed never runs, so the process is ended here as well.
            closeBtn.Click += (s, e) => { Application.Exit() ; Environment.Exit(0); };
            mainpanel.Controls.Add(closeBtn);

            // When pdm is null, no channel buttons are created and no payment is started, so the
            // price labels and QR code keep their initial content.
            if (Global.Initialize().pdm != null)
            {
                int index = 0;
                // Buttons stack 40 pixels apart from y = 10, so the first three sit at 10, 50 and
                // 90. Each icon is downloaded with LoadByHttpWebRequest while the form is being
                // built and scaled into a 20x16 bitmap.
                foreach (var item in Global.Initialize().pdm.Channels)
                {
                    // 创建支付方式按钮
                    var channelBtn = new System.Windows.Forms.Button
                    {
                        Text = item.Name,
                        Font = new System.Drawing.Font("微软雅黑", 10),
                        ForeColor = System.Drawing.Color.White,
                        BackColor = System.Drawing.Color.Transparent,
                        Size = new System.Drawing.Size(130, 30),
                        Location = new System.Drawing.Point(120, index * 40 + 10),
                        Cursor = System.Windows.Forms.Cursors.Hand,
                        Image = new Bitmap(Global.Initialize().LoadByHttpWebRequest(item.Icon), new System.Drawing.Size(20, 16)), // 支付方式图标
                        ImageAlign = System.Drawing.ContentAlignment.MiddleLeft,
                        TextAlign = ContentAlignment.MiddleRight,
                        Padding = new Padding(5, 0, 5, 0),
                        FlatStyle = System.Windows.Forms.FlatStyle.Flat,
                        FlatAppearance = {
                    BorderSize = 1,
                    BorderColor = System.Drawing.Color.FromArgb(100, 100, 100),
                    MouseOverBackColor = System.Drawing.Color.Transparent,
                    MouseDownBackColor = System.Drawing.Color.Transparent
                }
                    };





                    // Clearing paying makes any running poll loop stop at its next check. A loop
                    // that misses the cleared flag during the 200 ms pause still stops, as
                    // StartPaying begins a new round.
                    channelBtn.Click += (s, e) => {
                        //切换所有
                        paying = false;
                        Thread.Sleep(200);
                        foreach (var control in rightPanel.Controls)
                        {

                            // The `as Button` cast skips the QR panel, and the comparison with s
                            // leaves the clicked button for the red highlight below.
                            var button = control as Button;
                            if (button != null && button != s)
                            {
                                button.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(100, 100, 100);
                            }
                        }
                        channelBtn.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(200, 49, 49);
                        // 支付方式选择逻辑放在这里
                        StartPaying(item);
                    };

                    // 添加到右侧Panel
                    rightPanel.Controls.Add(channelBtn);
                    // The first channel is highlighted and its order created during construction,
                    // so a QR code is already in place when the form first appears.
                    if(index == 0)
                    {
                        channelBtn.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(200, 49, 49);
                        StartPaying(item);
                    }
                    index++;
                }
            }

        }

        /// <summary>
        /// Each gate returns silently on failure: an empty PayChannel, an unsuccessful goods
        /// request, an empty goods list, or a failed order. The previous prices and QR code then
        /// stay visible. Only the first goods item, Data[0], is ever used.
        /// </summary>
        public void StartPaying(PaymentDataModel.ChannelData item)
        {
            if(!string.IsNullOrEmpty(item.PayChannel))
            {
                var getInstaller = ApiDomain.I().GetInstaller(item.Currency);
                if (getInstaller.Success)
                {
                    if(getInstaller.Data.Count>0)
                    {
                        // The flag is set before the order request so that the loop started below
                        // sees it true.
                        paying = true;
                        var round = ++payRound;
                        // The order carries the chosen channel and currency, the first item's id
                        // and sale price, and the machine info serialised to JSON as the machine
                        // code.
                        var getPayV2 = ApiDomain.I().GetPayV2(new PayInfo2Arg()
                        {
                            PayChannel = item.PayChannel,
                            Currency = item.Currency,
                            MachineCode = JsonConvert.SerializeObject(MachineInfoUtil.I().GetMachineInfo()),
                            GoodsId = getInstaller.Data[0].GoodsId,
                            Price = getInstaller.Data[0].SalePrice
                        });
                        if(getPayV2.Success)
                        {
                            // The sale price goes in the large label and the regular price in the
                            // struck-through one.
                            priceLabel.Text = $"¥{getInstaller.Data[0].SalePrice}";
                            originalPrice.Text = $"¥{getInstaller.Data[0].Price}";
                            qrPanel.BackgroundImage = Global.Initialize().GenerateQrCode(getPayV2.Data.QrUrl, 105, 105);
                            // The loop runs on a thread-pool thread and captures this call's
                            // getPayV2, so each loop polls only its own order's hash key. It calls
                            // GetInfoV2 about every 50 ms plus the request time. It ends when
                            // paying becomes false, either after status 3 or when a channel is
                            // clicked, or when a later StartPaying has begun a new round.
                            Task.Factory.StartNew(() =>
                            {
                                while (paying && round == payRound)
                                {
                                    Thread.Sleep(50);
                                    var getinfoV2 = ApiDomain.I().GetInfoV2(getPayV2.Data.HashKey);
                                    if (getinfoV2.Success)
                                    {
                                        if(getinfoV2.Data.Status== 3)
                                        {
                                            // InvokeRequired stays false until the form's window
                                            // handle exists, so this waits until BeginInvoke below
                                            // has a handle to post to.
                                            do
                                            {
                                                Thread.Sleep(50);
                                            } while (!this.InvokeRequired);
                                            // BeginInvoke queues the work on the UI thread and
                                            // returns at once, so the loop clears paying right
                                            // after and finishes.
                                            this.BeginInvoke(new Action(() =>
                                            {
                                                Thread.Sleep(50);
                                                // The download URL comes from GetGameUrl for the key
                                                // of the game held in Global's GameDetailChooseNow.
                                                var progress2 = new Progress2(ApiDomain.I().GetGameUrl(Global.Initialize().GameDetailChooseNow.Key).Data.Url);
                                                this.Hide();
                                                // If this form was opened with ShowDialog, setting
                                                // DialogResult ends that call with OK.
                                                DialogResult = DialogResult.OK;
                                                progress2.Show();
                                            }));
                                            paying = false;
                                        }
                                    }
                                }
                            });
                        }
                    }
                }
            }
        }

        private Panel qrPanel;

        /// <summary>
        /// This flag is written by the UI thread and by a polling task, and each polling loop reads
        /// it as its exit condition.
        /// </summary>
        private volatile bool paying;
        /// <summary>
        /// Counts the StartPaying calls that start a loop; a loop whose round is no longer the
        /// latest ends at its next check.
        /// </summary>
        private volatile int payRound;
        private Panel mainpanel;
        private Panel rightPanel;
        private Label priceLabel;
        private Label originalPrice;
    }
}
