/*
 * A custom-painted push button that shows one WordInfo's InputWord, coloured by the item's state
 * and sized to fit the text. Assigning Info clears the text and then runs Reset, which copies the
 * text, selection and colour into the control. Painting draws the button pressed while the item is
 * selected. A left click or PerformClick toggles the item's selection, a right click raises
 * WordInfoDetail, and AfterCheckCLick copies Checked into the item and raises SelectedChanged.
 */
using GingerWinForms;
using RaltaTec.ZenlaToCore;
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;

namespace PMLibWinForms
{
    public class WordInfoVirtualButton : VirtualButtonBase, IWordInfoControl, IButtonControl
    {
        WordInfo _info = null;
        void SetWordInfo(WordInfo info)
        {
            // The text is cleared first so that a null Info leaves the button blank; Reset runs
            // only when there is an item.
            Text = string.Empty;
            _info = info;

            if (_info == null)
                return;

            Reset();
        }

        void DrawText(Graphics g, Rectangle parentRect)
        {           
            if (_info == null)
                return;
            // The text is centred vertically at Y = Height/2 - textHeight/2. For example, a height
            // of 24 and text 15 high give 12 - 7 = 5. Horizontally, the text is inset by the
            // control's margins.
            SizeF sz = g.MeasureString(_info.InputWord, this.Font);
            var textRect = parentRect;
            textRect.X += this.Margin.Left;
            textRect.Width -= this.Margin.Horizontal;
            int hText = (int)sz.Height;

            textRect.Y = (this.Height / 2) - (hText / 2);

            using (Brush brush = new SolidBrush(this.ForeColor))
            {
                g.DrawString(_info.InputWord, this.Font, brush, textRect);
            }
        }

        protected override PushButtonState GetState()
        {
            // A selected item forces the Pressed look whatever the mouse is doing.
            if (_info != null && _info.Selected)
                return PushButtonState.Pressed;
           
            return base.GetState();
        }

        public Color ColorOrdinal { get; set; } = SystemColors.ControlText;

        public Color ColorRequied { get; set; } = Color.DarkBlue;

        public Color ColorIgnored { get; set; } = SystemColors.GrayText;

        public event EventHandler SelectedChanged;

        public event EventHandler<WordInfoEventArgs> WordInfoDetail;

        public WordInfoVirtualButton()
        {
            this.MouseClick += WordInfoVirtualButton_MouseClick;
        }

        void WordInfoVirtualButton_MouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                _info.SetSelectedWithEvent(!_info.Selected);
            }
            else if (e.Button == MouseButtons.Right)
            {
                WordInfoDetail?.Invoke(this, new WordInfoEventArgs(_info));
            }
        }

        public WordInfo Info
        {
            get { return _info; }
            set { SetWordInfo(value); }
        }

        protected override void AfterCheckCLick()
        {
            _info.SetSelectedWithEvent(this.Checked);
            SelectedChanged?.Invoke(this, new EventArgs());
        }

        protected override void OnPaint(PaintEventArgs e)
        {          
            // The button background is drawn before the text, so the text stays on top.
            base.OnPaint(e);
            PushButtonState state = GetState();

            ButtonRenderer.DrawButton(e.Graphics, this.ClientRectangle, false, state);
            DrawText(e.Graphics, this.ClientRectangle);
        }

        public DialogResult DialogResult { get; set; }

        public void Reset()
        {
            if (_info == null)
                return;

            Text = _info.InputWord;
            Checked = _info.Selected;

            if (_info.State == WordInfoState.Ignored)
                ForeColor = ColorIgnored;
            else if (_info.State == WordInfoState.Required)            
                ForeColor = ColorRequied;
            else            
                ForeColor = ColorOrdinal;
            
            // Width is the measured text width plus the horizontal margins plus 1. For example,
            // text 40.6 wide with margins 3 and 3 gives 40 + 6 + 1 = 47.
            using (var g = this.CreateGraphics())
            {
                var sz = g.MeasureString(_info.InputWord, this.Font);
                Width = (int)sz.Width + this.Margin.Horizontal + 1;
            }         
        }

        public void InvalidateInfo()
        {
            Reset();
        }

        /// <summary>
        /// Default-button notifications from IButtonControl are ignored.
        /// </summary>
        public void NotifyDefault(bool value)
        {
            
        }

        /// <summary>
        /// Keyboard or programmatic activation toggles selection the same way a left click does,
        /// and does nothing while no item is assigned.
        /// </summary>
        public void PerformClick()
        {
            if(Info != null)
            {
                Info.SetSelectedWithEvent(!Info.Selected);
            }
        }
    }
}
