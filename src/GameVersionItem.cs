/*
 * A small card control that shows a game icon in a framed picture box at the left and the game's
 * name in a label to its right. A thin dark-red border with rounded corners is drawn around it on
 * every paint. Setting GameName copies the text into the label.
 */
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace WindowsFormsApp1
{
    public class GameVersionItem: UserControl
    {
        private PictureBox iconBox;
        public Label nameLabel;

        private string gameName;
        /// <summary>
        /// The null check only matters if the name is set before InitializeComponent has created
        /// the label; once the constructor has run, each set updates the visible text.
        /// </summary>
        public string GameName
        {
            get { return gameName; }
            set
            {
                gameName = value;
                if (nameLabel != null)
                {
                    nameLabel.Text = value;
                }
            }
        }

        /// <summary>
        /// The setter only swaps the field. The picture box that InitializeComponent already added
        /// to Controls stays on screen even if another one is assigned here.
        /// </summary>
        public PictureBox IconBox
        {
            get => iconBox;
            set => iconBox = value;
        }

        public GameVersionItem()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.Size = new System.Drawing.Size(145, 65);
            this.BackColor = System.Drawing.Color.Transparent;
            this.Cursor = System.Windows.Forms.Cursors.Default;
            this.Enabled = true;

            // 游戏图标
            IconBox = new PictureBox
            {
                Size = new Size(50, 50),
                Location = new Point(8, 8),
                BackColor = Color.FromArgb(40, 40, 45),
                SizeMode = PictureBoxSizeMode.Zoom,
                BorderStyle = BorderStyle.FixedSingle,
            };
            this.Controls.Add(IconBox);

            // 游戏名称
            nameLabel = new Label
            {
                Location = new System.Drawing.Point(65, 20),
                Size = new Size(75, 30),
                Font = new Font("微软雅黑", 8),
                ForeColor = Color.FromArgb(200, 200, 200),
                TextAlign = ContentAlignment.MiddleLeft,
            };
            this.Controls.Add(nameLabel);

            this.Paint += GameVersionItem_Paint;
        }

        private void GameVersionItem_Paint(object sender, PaintEventArgs e)
        {
            // 绘制红色边框
            using (Pen borderPen = new Pen(Color.FromArgb(100, 50, 50), 1))
            {
                // Taking one pixel off the width and height keeps the right and bottom strokes of
                // the 1-pixel pen inside the client area. With the 145x65 size this gives the
                // rectangle 0,0,144,64.
                Rectangle rect = new Rectangle(0, 0, Width - 1, Height - 1);
                int cornerRadius = 3; // 控制圆角效果
                using (GraphicsPath path = new GraphicsPath())
                {
                    // Each corner is a quarter arc with a diameter of 2 × radius = 6 pixels, added
                    // clockwise from the top-left. The figure joins the arcs with straight edges,
                    // and CloseFigure adds the left edge back to the start.
                    path.AddArc(rect.X, rect.Y, cornerRadius * 2, cornerRadius * 2, 180, 90);
                    path.AddArc(rect.Right - cornerRadius * 2, rect.Y, cornerRadius * 2, cornerRadius * 2, 270, 90);
                    path.AddArc(rect.Right - cornerRadius * 2, rect.Bottom - cornerRadius * 2, cornerRadius * 2, cornerRadius * 2, 0, 90);
                    path.AddArc(rect.X, rect.Bottom - cornerRadius * 2, cornerRadius * 2, cornerRadius * 2, 90, 90);
                    path.CloseFigure();

                    e.Graphics.DrawPath(borderPen, path);
                }
            }
        }
    }
}
