/*
 * A thin vertical scroll bar: a dark track with a thumb whose height shows how much of the range
 * fits the bar. Pressing the thumb drags it; pressing the track moves the thumb's middle there and
 * drags from that point. Every set of Value raises ValueChanged.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace WindowsFormsApp1
{
    public class CustomScrollBar : Control
    {
        private int value;
        private int dragOffset;
        private bool isDragging;

        public int Minimum { get; set; }
        public int Maximum { get; set; } = 100;

        public event EventHandler ValueChanged;

        public int Value
        {
            get => value;
            set
            {
                this.value = Math.Max(Minimum, Math.Min(Maximum, value));
                Invalidate();
                ValueChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public CustomScrollBar()
        {
            Width = 12;
            DoubleBuffered = true;
            BackColor = Color.FromArgb(45, 45, 52);
        }

        private int ThumbHeight => Math.Max(20, Height * Height / (Height + Maximum - Minimum));

        private int ThumbTop => Maximum == Minimum ? 0 : (Height - ThumbHeight) * (value - Minimum) / (Maximum - Minimum);

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            using (var brush = new SolidBrush(Color.FromArgb(120, 120, 130)))
            {
                e.Graphics.FillRectangle(brush, 2, ThumbTop, Width - 4, ThumbHeight);
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.Button != MouseButtons.Left)
            {
                return;
            }
            bool onThumb = e.Y >= ThumbTop && e.Y < ThumbTop + ThumbHeight;
            dragOffset = onThumb ? e.Y - ThumbTop : ThumbHeight / 2;
            isDragging = true;
            if (!onThumb)
            {
                MoveThumbTo(e.Y);
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (isDragging)
            {
                MoveThumbTo(e.Y);
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            isDragging = false;
        }

        /// <summary>
        /// Sets Value so that the grabbed point of the thumb sits at y.
        /// </summary>
        private void MoveThumbTo(int y)
        {
            int travel = Height - ThumbHeight;
            if (travel > 0)
            {
                Value = Minimum + (y - dragOffset) * (Maximum - Minimum) / travel;
            }
        }
    }
}
