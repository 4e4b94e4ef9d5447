/*
 * Shows one WordInfo as a chip whose label is the input word in capitals, marked by its matching
 * behaviour and exclusion flag, and sizes the control to that label plus whichever side parts are
 * visible. Setting Info builds the label and recomputes the width, and any real width change
 * raises WidthChanged so a host can lay the chips out again. A click on the checkbox panel toggles
 * the word's selection and the border. The close button deletes the word and raises Close, and a
 * label click raises WordInfoDetail and then re-measures. The checkbox glyph is drawn by hand from
 * the selection and a hover flag.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using RaltaTec;
using RaltaTec.ZenlaToCore;
using GingerWinForms;
using System.Windows.Forms.VisualStyles;

namespace PMLibWinForms
{
    public partial class WordInfoCtrl : UserControl, IWordInfoControl, IButtonControl
    {
        WordInfo _info;
        public WordInfoCtrl()
        {
            InitializeComponent();
        }

        public bool AllowChecx
        {
            get
            {
                return pnlCheckBox.Visible;
            }
            set
            {
                pnlCheckBox.Visible = value;
            }
        }

        public bool AllowClose
        {
            get
            {
                return virtualButtonClose.Visible;
            }
            set
            {
                virtualButtonClose.Visible = value;
            }
        }


        /// <summary>
        /// Needs a non-null _info. For example, "bolt" with BeginOrEnd and Excepted set gives
        /// "-BOLT...", and with Subsrt it gives "...BOLT...".
        /// </summary>
        private void UpdateText()
        {
            string s = _info.InputWord;
            if (_info.Behaviour == InputLexemBehaviour.BeginOrEnd)
            {
                s = _info.InputWord + "...";
            }
            else if (_info.Behaviour == InputLexemBehaviour.Subsrt)
            {
                s = "..." + _info.InputWord + "...";
            }

            if(_info.Excepted == true)
            {
                s = "-" + s;
            }

            virtualButton2.Text = s.ToUpper();
        }

        /// <summary>
        /// A null value is stored, but the old label and width stay; InvalidateInfo is what clears
        /// the label for null.
        /// </summary>
        private void SetWordInfo(WordInfo wi)
        {
            _info = wi;
            if (_info == null)
            {
                return;
            }
            UpdateText();
          

            ResetWidth();
        }
        public void ResetWidth()
        {

            int prev = this.Width;
            // The label docks to fill between the left-docked checkbox and the right-docked close
            // button, so the width is the sum of the visible parts. With zero margins, 60 px of
            // text plus the 25 px checkbox and 27 px close button gives 112.
            int cpWidth = TextRenderer.MeasureText(virtualButton2.Text, virtualButton2.Font).Width + virtualButton2.Margin.Horizontal;

            if (AllowChecx == true)
            {
                cpWidth += pnlCheckBox.Width + pnlCheckBox.Margin.Horizontal;
            }
            if (AllowClose == true)
            {
                cpWidth += virtualButtonClose.Width + virtualButtonClose.Margin.Horizontal;
            }

            this.Width = cpWidth;

            // This is raised only on an actual change, so calling ResetWidth again is cheap for
            // listeners.
            if (prev != this.Width)
            {
                WidthChanged?.Invoke(this, new EventArgs());
            }
        }
        public WordInfo Info
        {
           
            set
            {
                SetWordInfo(value);
            }
            get
            {
                return _info;
            }
        }

        /// <summary>
        /// Showing or hiding a side part changes the total width, so the chip is measured again.
        /// </summary>
        private void pnlCheckBox_VisibleChanged(object sender, EventArgs e)
        {
            ResetWidth();
        }

        private void virtualButtonClose_VisibleChanged(object sender, EventArgs e)
        {
            ResetWidth();
        }

        public event EventHandler Close;
        public event EventHandler CheckChanged;
        public event EventHandler<WordInfoEventArgs> WordInfoDetail;

        public event EventHandler WidthChanged;
        private void pnlCheckBox_Click(object sender, EventArgs e)
        {
            // The selection is flipped before it is read below, so the border and the repainted
            // glyph show the new state. With no word, the click is ignored.
            if (Info == null)
            {
                return;
            }
            Info.SetSelectedWithEvent(!Info.Selected);
            
            pnlCheckBox.Invalidate();
            if (Info.Selected)
            {
                this.BorderStyle = BorderStyle.FixedSingle;
            }
            else
            {
                this.BorderStyle = BorderStyle.None;
            }

            CheckChanged?.Invoke(this, new EventArgs());
        }


        private void virtualButtonClose_Click(object sender, EventArgs e)
        {
            // The word is deleted only when something listens to Close, so an unhandled chip never
            // deletes its word.
            if (Close != null)
            {
                Info.Delete();
                Close(this, new EventArgs());
            }
        }

        private void virtualButton2_Click(object sender, EventArgs e)
        {
            EventHandler<WordInfoEventArgs> ed = WordInfoDetail;
            if(ed != null)
            {
                ed(this, new WordInfoEventArgs(this.Info));
               // The width is measured again and the chip repainted after the handlers run, so
               // label changes they make are shown.
               ResetWidth();
               this.Invalidate();
            }
            
        }
        /// <summary>
        /// This refreshes the label from the current Info without resizing. With null, it clears
        /// the label and the border instead.
        /// </summary>
        public void InvalidateInfo()
        {
            if(Info == null)
            {
                virtualButton2.Text = string.Empty;
                BorderStyle = BorderStyle.None;
                return;
            }
            UpdateText();
        }
        #region UI 
        bool _checkBoxHovered;
        CheckBoxState GetCheckBoxState()
        {
            if (Info == null)
            {
                // With no word, the glyph shows as unchecked and disabled.
                return CheckBoxState.UncheckedDisabled;
            }
            if(_checkBoxHovered == true)
            {
                if (Info.Selected)
                {
                    return CheckBoxState.CheckedHot;
                }
                return CheckBoxState.UncheckedHot;
            }
            else
            {
                if (Info.Selected)
                {
                    return CheckBoxState.CheckedNormal;
                }
                return CheckBoxState.UncheckedNormal;
            }
        }
        private void PnlCheckBox_Paint(object sender, PaintEventArgs e)
        {
            var glyphSize = CheckBoxRenderer.GetGlyphSize(e.Graphics, CheckBoxState.UncheckedNormal);
            // This centres the glyph in the panel. For the 25x26 panel and a 13-pixel
            // glyph, that gives (6,7).
            Point p = new Point(pnlCheckBox.ClientSize.Width / 2 - glyphSize.Width / 2, pnlCheckBox.ClientSize.Height / 2 - glyphSize.Height / 2);
            CheckBoxRenderer.DrawCheckBox(e.Graphics, p, GetCheckBoxState());
        }

        private void PnlCheckBox_MouseEnter(object sender, EventArgs e)
        {
            if (_checkBoxHovered == false)
            {
                _checkBoxHovered = true;
                pnlCheckBox.Invalidate();
            }
        }

        private void PnlCheckBox_MouseHover(object sender, EventArgs e)
        {
            // The same guard as MouseEnter stops repeated repaints while the pointer stays over
            // the box.
            if (_checkBoxHovered == false)
            {
                _checkBoxHovered = true;
                pnlCheckBox.Invalidate();
            }
        }

        private void PnlCheckBox_MouseLeave(object sender, EventArgs e)
        {
            if (_checkBoxHovered == true)
            {
                _checkBoxHovered = false;
                pnlCheckBox.Invalidate();
            }
        }
        #endregion

        public DialogResult DialogResult { get; set; }

        public void NotifyDefault(bool value)
        {
        }

        public void PerformClick()
        {
           // Activating the control as a button toggles the checkbox.
           pnlCheckBox_Click(this, new EventArgs());
        }
    }
}
