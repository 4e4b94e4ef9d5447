/*
 * Shows one WordInfo as a flat, auto-sizing button. Its text, font style and colours are rebuilt
 * by ResetInfo from the info's word, behaviour, exclusion, selection and state, and from the
 * WordInfoStyler settings. Setting Info or calling InvalidateInfo triggers the rebuild. A click
 * toggles selection through SetSelectedWithEvent, and a right mouse press raises WordInfoDetail;
 * both then rebuild. The button creates its styled fonts from the font captured at the first Info
 * assignment, and disposes each one once it is replaced.
 */
using System;
using System.Drawing;

using System.Windows.Forms;

using RaltaTec;
using RaltaTec.ZenlaToCore;

namespace PMLibWinForms {
    public class WordInfoButton : Button, IWordInfoControl {

        /// <summary>
        /// Base font captured once; every styled font is derived from it, and it is restored when
        /// no styling applies.
        /// </summary>
        private Font _defaultFont;
        /// <summary>
        /// Font this button created and currently shows, or null; kept only so it can be disposed
        /// when replaced.
        /// </summary>
        private Font _styledFont;

        private WordInfo _info;
        private WordInfoStyler _styler;
        private void SetWordInfo(WordInfo value)
        {
            // Captured only on the first assignment, while Font is still the control's own font,
            // so a styled font is never taken as the base.
            if (_defaultFont == null)
                _defaultFont = Font;
            _info = value;
            // A null info clears the text but leaves the font and colours as they were.
            if (_info == null) {
                Text = string.Empty;
                return;
            }
            ResetInfo();
        }

        /// <summary>
        /// The styler flags add Bold and Underline, and the argument adds Italic; with the default
        /// styler (bold off, underline on) and true it gives Italic | Underline.
        /// </summary>
        private FontStyle GetFontStyle(bool italicGenerated)
        {
            if (italicGenerated) {
                if (_styler.BoldSynoymCount && _styler.UnderlineSynonymCount)
                    return FontStyle.Bold | FontStyle.Italic | FontStyle.Underline;
                else if (_styler.BoldSynoymCount && !_styler.UnderlineSynonymCount)
                    return FontStyle.Bold | FontStyle.Italic;
                else if (!_styler.BoldSynoymCount && _styler.UnderlineSynonymCount)
                    return FontStyle.Italic | FontStyle.Underline;
                else
                    return FontStyle.Italic;
            }
            else {
                if (_styler.BoldSynoymCount && _styler.UnderlineSynonymCount)
                    return FontStyle.Bold | FontStyle.Underline;
                else if (_styler.BoldSynoymCount && !_styler.UnderlineSynonymCount)
                    return FontStyle.Bold;
                else if (!_styler.BoldSynoymCount && _styler.UnderlineSynonymCount)
                    return FontStyle.Underline;
                else
                    return FontStyle.Regular;
            }
        }

        /// <summary>
        /// Needs a non-null _info and _styler, and rebuilds text, font and colours from scratch on
        /// every call.
        /// </summary>
        private void ResetInfo()
        {
            string txtContainer = _info.InputWord;

            // For InputWord "cat": LeftAnalysis gives "cat...", BothStrongOrPartial gives
            // "...cat...", and an excepted LeftAnalysis word shows "-cat...".
            if (_info.Behaviour == InputLexemBehaviour.LeftAnalysis)
                txtContainer = _info.InputWord + "...";
            else if (_info.Behaviour == InputLexemBehaviour.BothStrongOrPartial)
                txtContainer = "..." + _info.InputWord + "...";

            if (_info.Excepted)
                txtContainer = "-" + txtContainer;

            Text = txtContainer;

            Font oldStyledFont = _styledFont;
            // More than one output word takes precedence, so an Optional word is italic only when
            // it has at most one output word.
            if (Info.OutputWords.Count > 1) {
                _styledFont = new Font(_defaultFont, GetFontStyle(_styler.ItalicManualInput));
                Font = _styledFont;
            }
            else if (Info.State == WordInfoState.Optional) {
                _styledFont = new Font(_defaultFont, FontStyle.Italic);
                Font = _styledFont;
            }
            else {
                _styledFont = null;
                Font = _defaultFont;
            }
            // The old font is disposed only after the new one is assigned, so the control never
            // holds a disposed font.
            oldStyledFont?.Dispose();

            // Selected excepted words use the minus colours; other selected words use the selected
            // background with disallow or allow hover, border and text colours.
            if (_info.Selected) {
                if (_info.Excepted) {
                    BackColor = _styler.BackColorMinusSelected;
                    FlatAppearance.MouseOverBackColor = _styler.HoverColorMinus;
                    FlatAppearance.BorderColor = _styler.BorderColorMinus;
                    ForeColor = _styler.ForeColorMinus;
                }
                else {
                    BackColor = _styler.BackColorSelected;
                    if (_info.State == WordInfoState.Disallow) {
                        FlatAppearance.MouseOverBackColor = _styler.HoverColorDisallow;
                        FlatAppearance.BorderColor = _styler.BorderColorDisallow;
                        ForeColor = _styler.ForeColorDisallow;
                    }
                    else {
                        FlatAppearance.MouseOverBackColor = _styler.HoverColorAllow;
                        FlatAppearance.BorderColor = _styler.BorderColorAllow;
                        ForeColor = _styler.ForeColorAllow;
                    }
                }
            }
            else {
                // Unselected words always get the inactive border; only hover and text colour
                // depend on Disallow.
                BackColor = _styler.BackColorUnselected;
                FlatAppearance.BorderColor = _styler.BorderColorInactive;
                if (_info.State == WordInfoState.Disallow) {
                    FlatAppearance.MouseOverBackColor = _styler.HoverColorDisallow;
                    ForeColor = _styler.ForeColorDisallow;
                }
                else {
                    FlatAppearance.MouseOverBackColor = _styler.HoverColorAllow;
                    ForeColor = _styler.ForeColorUnselected;
                }
            }
        }
        protected override void OnClick(EventArgs e)
        {
            // The base call raises Click first, so Click handlers see the selection state before
            // the toggle.
            base.OnClick(e);
            if (Info == null)
                return;
            Info.SetSelectedWithEvent(!Info.Selected);
            // Selection changes the colours, so the button is rebuilt right after the toggle.
            ResetInfo();
        }

        protected override void OnMouseDown(MouseEventArgs mevent)
        {
            base.OnMouseDown(mevent);

            if (mevent.Button == MouseButtons.Right) {
                WordInfoDetail?.Invoke(this, new WordInfoEventArgs(Info));
                // Rebuilt after the handlers run, so changes they made to the info or the styler
                // show at once.
                ResetInfo();
            }
        }

        public WordInfoButton() 
            : base()
        {
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            TextAlign = ContentAlignment.MiddleLeft;
            FlatStyle = FlatStyle.Flat;
            FlatAppearance.BorderSize = 1;
            // Border starts in the back colour, so it does not stand out until ResetInfo sets the
            // styler colours.
            FlatAppearance.BorderColor = this.BackColor;
            FlatAppearance.MouseOverBackColor = Color.LightBlue;
            // Each button made this way has its own styler.
            _styler = new WordInfoStyler();
        }

        public WordInfoButton(WordInfoStyler styler)
            : base()
        {
            // The passed styler is held by reference, so several buttons can share one styler.
            _styler = styler;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            TextAlign = ContentAlignment.MiddleLeft;
            FlatStyle = FlatStyle.Flat;
            FlatAppearance.BorderSize = 1;
            FlatAppearance.BorderColor = _styler.BorderColorAllow;
            FlatAppearance.MouseOverBackColor = _styler.HoverColorAllow;
        }

#region IWordInfoControl Support

        /// <summary>
        /// Returns the live instance; edits take effect on the next ResetInfo or InvalidateInfo.
        /// </summary>
        public WordInfoStyler Styler {
            get { return _styler; }
        }


        public WordInfo Info {
            get { return _info; }
            set { SetWordInfo(value); }
        }
        public event EventHandler<WordInfoEventArgs> WordInfoDetail;


        /// <summary>
        /// Rebuilds after external changes to Info or Styler; unlike the Info setter, it does not
        /// capture the default font.
        /// </summary>
        public void InvalidateInfo()
        {
            if (Info == null) {
                Text = string.Empty;
                return;
            }
            ResetInfo();
        }

        #endregion
    }
}
