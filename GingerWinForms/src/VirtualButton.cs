using System;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using ContentAlignment = System.Drawing.ContentAlignment;

namespace GingerWinForms
{
    /// <summary>
    /// Рисуемая кнопка без окна-кнопки: состояние считается по мыши и отметке
    /// </summary>
    public class VirtualButtonBase : Control
    {
        private bool _checked;
        private bool _mouseOver;
        private bool _mouseDown;

        public VirtualButtonBase()
        {
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint, true);
        }

        public bool Checked
        {
            get { return _checked; }
            set { _checked = value; Invalidate(); }
        }

        /// <summary>
        /// Нажатие переключает Checked
        /// </summary>
        public bool UseChecking { get; set; }

        protected virtual PushButtonState GetState()
        {
            if (!Enabled)
                return PushButtonState.Disabled;
            if (_mouseDown || _checked)
                return PushButtonState.Pressed;
            if (_mouseOver)
                return PushButtonState.Hot;
            return PushButtonState.Normal;
        }

        protected virtual void AfterCheckCLick()
        {
        }

        protected override void OnClick(EventArgs e)
        {
            if (UseChecking)
            {
                Checked = !Checked;
                AfterCheckCLick();
            }
            base.OnClick(e);
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            _mouseOver = true;
            Invalidate();
            base.OnMouseEnter(e);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            _mouseOver = false;
            Invalidate();
            base.OnMouseLeave(e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            _mouseDown = e.Button == MouseButtons.Left;
            Invalidate();
            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            _mouseDown = false;
            Invalidate();
            base.OnMouseUp(e);
        }
    }

    /// <summary>
    /// Кнопка с картинкой и текстом; в обычном состоянии может выглядеть как надпись
    /// </summary>
    public class VirtualButton : VirtualButtonBase
    {
        private Image _image;
        private Image _imageChecked;
        private bool _autoWidth;

        public bool AutoWidth
        {
            get { return _autoWidth; }
            set { _autoWidth = value; ResetWidth(); }
        }

        public ContentAlignment ContentAlignment { get; set; } = ContentAlignment.MiddleCenter;

        public Image Image
        {
            get { return _image; }
            set { _image = value; ResetWidth(); Invalidate(); }
        }

        /// <summary>
        /// Картинка отмеченной кнопки (если не задана - Image)
        /// </summary>
        public Image ImageChecked
        {
            get { return _imageChecked; }
            set { _imageChecked = value; Invalidate(); }
        }

        /// <summary>
        /// Картинка рисуется размером 16x16
        /// </summary>
        public bool ImageFixedSize { get; set; }

        /// <summary>
        /// В обычном состоянии рамка кнопки не рисуется
        /// </summary>
        public bool NormalAsLabel { get; set; }

        /// <summary>
        /// Цвет рамки отмеченной кнопки
        /// </summary>
        public Color SelectedFrameColor { get; set; } = SystemColors.WindowText;

        private Image GetCurrentImage()
        {
            if (Checked && _imageChecked != null)
                return _imageChecked;
            return _image;
        }

        private Size GetImageSize(Image img)
        {
            if (img == null)
                return Size.Empty;
            return ImageFixedSize ? new Size(16, 16) : img.Size;
        }

        private Size GetContentSize()
        {
            Size imgSize = GetImageSize(GetCurrentImage());
            Size textSize = string.IsNullOrEmpty(Text) ? Size.Empty : TextRenderer.MeasureText(Text, Font);
            return new Size(imgSize.Width + textSize.Width, Math.Max(imgSize.Height, textSize.Height));
        }

        private void ResetWidth()
        {
            if (_autoWidth)
                Width = GetContentSize().Width + Padding.Horizontal + 8;
        }

        protected override void OnTextChanged(EventArgs e)
        {
            ResetWidth();
            Invalidate();
            base.OnTextChanged(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            PushButtonState state = GetState();
            if (NormalAsLabel && state == PushButtonState.Normal)
                e.Graphics.Clear(BackColor);
            else
                ButtonRenderer.DrawButton(e.Graphics, ClientRectangle, state);

            Size content = GetContentSize();
            Rectangle r = ClientRectangle;
            r.Inflate(-3, -3);
            int x = r.Left;
            int y = r.Top;
            if (ContentAlignment == ContentAlignment.TopCenter || ContentAlignment == ContentAlignment.MiddleCenter || ContentAlignment == ContentAlignment.BottomCenter)
                x = r.Left + (r.Width - content.Width) / 2;
            else if (ContentAlignment == ContentAlignment.TopRight || ContentAlignment == ContentAlignment.MiddleRight || ContentAlignment == ContentAlignment.BottomRight)
                x = r.Right - content.Width;
            if (ContentAlignment == ContentAlignment.MiddleLeft || ContentAlignment == ContentAlignment.MiddleCenter || ContentAlignment == ContentAlignment.MiddleRight)
                y = r.Top + (r.Height - content.Height) / 2;
            else if (ContentAlignment == ContentAlignment.BottomLeft || ContentAlignment == ContentAlignment.BottomCenter || ContentAlignment == ContentAlignment.BottomRight)
                y = r.Bottom - content.Height;

            Image img = GetCurrentImage();
            if (img != null)
            {
                Size imgSize = GetImageSize(img);
                e.Graphics.DrawImage(img, x, y + (content.Height - imgSize.Height) / 2, imgSize.Width, imgSize.Height);
                x += imgSize.Width;
            }
            if (!string.IsNullOrEmpty(Text))
                TextRenderer.DrawText(e.Graphics, Text, Font, new Point(x, y + (content.Height - TextRenderer.MeasureText(Text, Font).Height) / 2), Enabled ? ForeColor : SystemColors.GrayText);
            if (Checked)
            {
                using (Pen p = new Pen(SelectedFrameColor))
                    e.Graphics.DrawRectangle(p, 0, 0, Width - 1, Height - 1);
            }
        }
    }

    /// <summary>
    /// Кнопка прокрутки со стрелкой
    /// </summary>
    public class VirtualButtonScroll : VirtualButtonBase
    {
        private ArrowDirection _direction = ArrowDirection.Right;

        public ArrowDirection Direction
        {
            get { return _direction; }
            set { _direction = value; Invalidate(); }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            ButtonRenderer.DrawButton(e.Graphics, ClientRectangle, GetState());
            int cx = Width / 2;
            int cy = Height / 2;
            int s = Math.Max(2, Math.Min(Width, Height) / 4);
            Point[] arrow;
            if (_direction == ArrowDirection.Left)
                arrow = new[] { new Point(cx + s / 2, cy - s), new Point(cx + s / 2, cy + s), new Point(cx - s / 2, cy) };
            else if (_direction == ArrowDirection.Right)
                arrow = new[] { new Point(cx - s / 2, cy - s), new Point(cx - s / 2, cy + s), new Point(cx + s / 2, cy) };
            else if (_direction == ArrowDirection.Up)
                arrow = new[] { new Point(cx - s, cy + s / 2), new Point(cx + s, cy + s / 2), new Point(cx, cy - s / 2) };
            else
                arrow = new[] { new Point(cx - s, cy - s / 2), new Point(cx + s, cy - s / 2), new Point(cx, cy + s / 2) };
            using (Brush b = new SolidBrush(Enabled ? ForeColor : SystemColors.GrayText))
                e.Graphics.FillPolygon(b, arrow);
        }
    }
}
