/*
 * A WinForms label that shows one WordInfo as text and lets the user toggle its selection.
 * Assigning Info or calling InvalidateInfo rebuilds the text, border and font from that object. A
 * left click or PerformClick flips its selection through SetSelectedWithEvent, and a right click
 * raises WordInfoDetail. The text turns blue while the mouse is over it and returns to a default
 * colour on leave.
 */
using RaltaTec;
using RaltaTec.ZenlaToCore;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PMLibWinForms
{
    public class WordInfoLabel : Label, IWordInfoControl, IButtonControl
    {
        private WordInfo _info;
        /// <summary>
        /// Colour that OnMouseLeave restores; OnForeColorChanged switches it to red once red is
        /// assigned.
        /// </summary>
        private Color _defaultColor = SystemColors.ControlText;

        /// <summary>
        /// Taken from Font on the first SetWordInfo call, before ResetInfo can make the label bold,
        /// so the plain font can be restored later.
        /// </summary>
        private Font _defaultFont;

        /// <summary>
        /// Created once from _defaultFont the first time a bold display is needed, then reused.
        /// </summary>
        private Font _boldFont;

        /// <summary>
        /// A null info clears the text and border; any other value is rendered by ResetInfo.
        /// </summary>
        private void SetWordInfo(WordInfo info)
        {
            if (this._defaultFont == null)
            {
                this._defaultFont = Font;
            }
            this._info = info;
            if (this._info == null)
            {
                Text = string.Empty;
                BorderStyle = BorderStyle.None;
            }
            else
            {
                ResetInfo();
            }
        }

        /// <summary>
        /// Needs _info to be non-null. For example, InputWord "cat" with PartOfIncluding and
        /// Excepted set gives "-...cat...".
        /// </summary>
        private void ResetInfo()
        {
            string str = this._info.InputWord;
            if (this._info.Behaviour == InputLexemBehaviour.AnyIncluding)
            {
                str = this._info.InputWord + "...";
            }
            else if (this._info.Behaviour == InputLexemBehaviour.PartOfIncluding)
            {
                str = "..." + this._info.InputWord + "...";
            }
            if (this._info.Excepted)
            {
                str = "-" + str;
            }
            Text = str;
            if (this._info.Selected)
            {
                BorderStyle = BorderStyle.Fixed3D;
            }
            else
            {
                BorderStyle = BorderStyle.None;
            }
            // More than one output word is shown in bold; one or none uses the default font.
            if (this.Info.OutputWords.Count > 1)
            {
                if (this._boldFont == null)
                {
                    this._boldFont = new Font(this._defaultFont, FontStyle.Bold);
                }
                Font = this._boldFont;
            }
            else
            {
                Font = this._defaultFont;
            }
        }

        public WordInfo Info
        {
            get
            {
                return this._info;
            }
            set
            {
                SetWordInfo(value);
            }
        }

        public DialogResult DialogResult { get; set; }

        public event EventHandler<WordInfoEventArgs> WordInfoDetail;


        protected override void OnMouseClick(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                if (Info != null)
                {
                    // The border is set from Selected as read back after the toggle, so it matches
                    // whatever value the object holds.
                    Info.SetSelectedWithEvent(!Info.Selected);
                    if (Info.Selected)
                    {
                        BorderStyle = BorderStyle.Fixed3D;
                    }
                    else
                    {
                        BorderStyle = BorderStyle.None;
                    }
                }
            }
            else
                if (e.Button == MouseButtons.Right)
            {
                // With no subscribers, a right click only reaches the base handler.
                if (this.WordInfoDetail != null)
                {
                    this.WordInfoDetail(this, new WordInfoEventArgs(this.Info));
                }
            }
            base.OnMouseClick(e);
        }

        protected override void OnMouseHover(EventArgs e)
        {
            ForeColor = Color.Blue;
            base.OnMouseHover(e);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            ForeColor = this._defaultColor;
            base.OnMouseLeave(e);
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            ForeColor = Color.Blue;
            base.OnMouseEnter(e);
        }

        /// <summary>
        /// Only red becomes the new default colour; blue from hovering or any other colour leaves
        /// it unchanged.
        /// </summary>
        protected override void OnForeColorChanged(EventArgs e)
        {
            base.OnForeColorChanged(e);
            if (ForeColor != this._defaultColor)
            {
                if (ForeColor.Equals(Color.Red))
                {
                    this._defaultColor = Color.Red;
                }
            }
        }

        /// <summary>
        /// Redraws the current Info after it has changed elsewhere, without replacing it.
        /// </summary>
        public void InvalidateInfo()
        {
            if (Info == null)
            {
                Text = string.Empty;
                BorderStyle = BorderStyle.None;
            }
            else
            {
                ResetInfo();
            }
        }

        public void NotifyDefault(bool value)
        {
        }

        /// <summary>
        /// Toggles selection like a left click, but leaves BorderStyle as it is.
        /// </summary>
        public void PerformClick()
        {
            if (Info != null)
            {
                Info.SetSelectedWithEvent(!Info.Selected);
            }
        }
    }
}
