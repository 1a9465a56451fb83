/*
 * A 300x162 game card of the store window: the game's image at the left, its title, a short
 * description and an install button at the right, framed by a thin dark-red rounded border in the
 * style of GameVersionItem. The button raises ButtonClick.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace WindowsFormsApp1
{
    public class CardControl : UserControl
    {
        private PictureBox imageBox;
        private Label lblTitle;
        public Label lblDesc;
        private Button button;

        public event EventHandler ButtonClick;

        public string Title
        {
            get => lblTitle.Text;
            set => lblTitle.Text = value;
        }

        public string Description
        {
            get => lblDesc.Text;
            set => lblDesc.Text = value;
        }

        public string ButtonText
        {
            get => button.Text;
            set => button.Text = value;
        }

        public Image GameImage
        {
            get => imageBox.Image;
            set => imageBox.Image = value;
        }

        public CardControl()
        {
            Size = new Size(300, 162);
            BackColor = Color.FromArgb(28, 29, 37);

            // With the 162 px card height, the 142 px image at y 10 leaves 10 px above and below
            // it; the text column starts at x 150 and, 140 px wide, ends at 290, 10 px short of
            // the 300 px edge.
            imageBox = new PictureBox
            {
                Size = new Size(130, 142),
                Location = new Point(10, 10),
                BackColor = Color.FromArgb(40, 40, 45),
                SizeMode = PictureBoxSizeMode.StretchImage,
            };
            Controls.Add(imageBox);

            lblTitle = new Label
            {
                Location = new Point(150, 10),
                Size = new Size(140, 24),
                Font = new Font("微软雅黑", 11, FontStyle.Bold),
                ForeColor = Color.White,
            };
            Controls.Add(lblTitle);

            // The description fills y 38 to 110 under the 24 px title and stops 8 px above the
            // button, which spans y 118 to 150.
            lblDesc = new Label
            {
                Location = new Point(150, 38),
                Size = new Size(140, 72),
                Font = new Font("微软雅黑", 8),
                ForeColor = Color.FromArgb(180, 180, 180),
            };
            Controls.Add(lblDesc);

            button = new Button
            {
                Location = new Point(150, 118),
                Size = new Size(140, 32),
                Font = new Font("微软雅黑", 10, FontStyle.Bold),
                ForeColor = Color.White,
                BackColor = Color.FromArgb(200, 49, 49),
                FlatStyle = FlatStyle.Flat,
                Cursor = Cursors.Hand,
            };
            // A zero flat border leaves the red fill as the button's only outline.
            button.FlatAppearance.BorderSize = 0;
            // The inner click is raised again with the card as sender, so a ButtonClick handler
            // gets the CardControl, not the Button.
            button.Click += (s, e) => ButtonClick?.Invoke(this, e);
            Controls.Add(button);

            // The border is drawn on the card's own surface, which the children leave uncovered in
            // the margins around them.
            Paint += CardControl_Paint;
        }

        private void CardControl_Paint(object sender, PaintEventArgs e)
        {
            using (Pen borderPen = new Pen(Color.FromArgb(100, 50, 50), 1))
            using (GraphicsPath path = new GraphicsPath())
            {
                // The rectangle is one pixel short of the size so the 1 px pen's right and bottom
                // lines land inside the control: 300x162 gives corners at 0,0 and 299,161.
                Rectangle rect = new Rectangle(0, 0, Width - 1, Height - 1);
                int cornerRadius = 3;
                // Each corner is a 90° arc in a 6 px square, going clockwise from the top-left at
                // 180°; the path joins consecutive arcs with straight edges, and CloseFigure adds
                // the last, left one.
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
