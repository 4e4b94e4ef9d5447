/*
 * Fills a flow layout panel with one control per word and sizes both the panel and this control to
 * fit the resulting rows. Each SetWords overload follows the same order: optionally hide the
 * panel, suspend layout, dispose the old controls, add the new ones, resume layout, call
 * ResetHeight, then show the panel again. Three of the overloads raise
 * WordInfoContainsInSearchArray for each word and paint it red when a handler answers false.
 * Detail requests from any word control are re-raised as this control's WordInfoDetail, and the
 * expand button toggles ShowDetail.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using RaltaTec.ZenlaToCore;
using PMLibWinForms.Properties;

namespace PMLibWinForms
{
    public partial class NameByWordsViewControl : UserControl
    {
        /// <summary>
        /// Changed only through SetShowDetail, so the expand button's icon always matches this
        /// flag.
        /// </summary>
        private bool _showDetail;
        private WordInfoStyler _styler = new WordInfoStyler();
        private bool _showDetailButtonVisible;

        private bool GetShowDetail()
        {
            return _showDetail;
        }
        private void SetShowDetail(bool value)
        {
            _showDetail = value;
            // When detail is shown, the button offers collapsing; otherwise it offers expanding.
            if (_showDetail)
            {
                btnExpand.Image = Resources.Collapse_16;
            }
            else
            {
                btnExpand.Image = Resources.Expand_16;
            }
        }

        private void ClearWords()
        {
            // Walks backwards because each Remove shifts the later indexes down. The removed
            // controls are disposed here because the panel no longer owns them.
            for (int i = flowLayoutPanel1.Controls.Count - 1; i >= 0; i--)
            {
                Control control = flowLayoutPanel1.Controls[i];
                flowLayoutPanel1.Controls.Remove(control);
                control.Dispose();
            }
        }

        /// <summary>
        /// A null info produces no label and returns null.
        /// </summary>
        private IWordInfoControl ProduceInfoControlLabel(WordInfo info)
        {
            if (info == null)
            {
                return null;
            }
            WordInfoLabel lab = new WordInfoLabel();
            lab.Info = info;
            lab.AutoSize = true;
            lab.WordInfoDetail += Vb_WordInfoDetail;
            return lab;
        }

        private IWordInfoControl ProduceInfoControlVirtualButton(WordInfo info)
        {
            WordInfoVirtualButton vb = new WordInfoVirtualButton();
            vb.Height = BUTTONS_HEIGHT;
            vb.Info = info;
            vb.WordInfoDetail += Vb_WordInfoDetail;
            return vb;
        }

        private IWordInfoControl ProduceInfoControlButton(WordInfo info)
        {
            // Every button receives the same styler instance that the Styler property exposes.
            WordInfoButton vb = new WordInfoButton(_styler);
            vb.Info = info;
            vb.WordInfoDetail += Vb_WordInfoDetail;
            return vb;
        }

        private IWordInfoControl ProduceInfoControl(WordInfo info, bool AsLabel)
        {
            if (AsLabel)
            {
                return ProduceInfoControlLabel(info);
            }
            else
            {
                return ProduceInfoControlButton(info);
            }
        }

        /// <summary>
        /// Serves as the row height for an empty panel in ResetHeight and as the first-row
        /// threshold in GetRowCount.
        /// </summary>
        private static int BUTTONS_HEIGHT = 22;

        public NameByWordsViewControl()
        {
            InitializeComponent();
            _showDetailButtonVisible = panel1.Visible;
        }

        public bool DrawAsLabel { get; set; }

        public WordInfoStyler Styler
        {
            get
            {
                return _styler;
            }
        }

        /// <summary>
        /// When true, the panel stays hidden while it is rebuilt, so partly built rows are not
        /// shown; every SetWords makes it visible again at the end.
        /// </summary>
        public bool HideFlowLayoutPanelOnResetInfos { get; set; }

        /// <summary>
        /// Showing or hiding this strip does not move the flow panel by itself; ResetHeight must
        /// run afterwards to take the strip's width into account.
        /// </summary>
        public bool ShowDetailButtonVisible
        {
            get
            {
                return _showDetailButtonVisible;
            }
            set
            {
                _showDetailButtonVisible = value;
                panel1.Visible = value;
            }
        }

        public bool ShowDetail
        {
            get
            {
                return GetShowDetail();
            }
            set
            {
                SetShowDetail(value);
            }
        }

        public event EventHandler<WordInfoEventArgs> WordInfoDetail;
        /// <summary>
        /// Handlers set Result to false for a word that is not in the current search. Result starts
        /// as true, so with no handler no word turns red.
        /// </summary>
        public event EventHandler<WordInfoEventArgs> WordInfoContainsInSearchArray;
        public event EventHandler OnShowDetailChanged;
        public event EventHandler OnResetHeight;

        /// <summary>
        /// Adds the entries as given, with no search check and no null filtering; a null array
        /// throws at Length.
        /// </summary>
        public void SetWords(WordInfo[] infos)
        {
            if (HideFlowLayoutPanelOnResetInfos)
            {
                flowLayoutPanel1.Visible = false;
            }
            flowLayoutPanel1.SuspendLayout();
            ClearWords();
            for (int i = 0; i < infos.Length; i++)
            {
                IWordInfoControl con = ProduceInfoControl(infos[i], DrawAsLabel);
                flowLayoutPanel1.Controls.Add((Control)con);
            }
            flowLayoutPanel1.ResumeLayout();
            ResetHeight();
            flowLayoutPanel1.Visible = true;
        }

        public void SetWords(WordInfoCollection collection)
        {
            if (HideFlowLayoutPanelOnResetInfos)
            {
                flowLayoutPanel1.Visible = false;
            }
            flowLayoutPanel1.SuspendLayout();
            ClearWords();
            for (int i = 0; i < collection.Count; i++)
            {
                WordInfo info = collection[i];
                if (info != null)
                {
                    IWordInfoControl con = ProduceInfoControl(info, DrawAsLabel);
                    WordInfoEventArgs containsArgs = new WordInfoEventArgs(info);
                    // Preset to true, so the word stays in its normal colour unless a handler
                    // clears Result.
                    containsArgs.Result = true;
                    WordInfoContainsInSearchArray?.Invoke(this, containsArgs);
                    if (!containsArgs.Result)
                    {
                        ((Control)con).ForeColor = System.Drawing.Color.Red;
                    }
                    flowLayoutPanel1.Controls.Add((Control)con);
                }
            }
            flowLayoutPanel1.ResumeLayout();
            ResetHeight();
            flowLayoutPanel1.Visible = true;
        }

        /// <summary>
        /// Controls follow the order of lexems. Lexems for which GetInfo returns null are skipped.
        /// </summary>
        public void SetWords(string[] lexems, WordInfoCollection collection)
        {
            if (HideFlowLayoutPanelOnResetInfos)
            {
                flowLayoutPanel1.Visible = false;
            }
            flowLayoutPanel1.SuspendLayout();
            ClearWords();
            for (int i = 0; i < lexems.Length; i++)
            {
                WordInfo info = collection.GetInfo(lexems[i]);
                if (info != null)
                {
                    IWordInfoControl con = ProduceInfoControl(info, DrawAsLabel);
                    WordInfoEventArgs containsArgs = new WordInfoEventArgs(info);
                    containsArgs.Result = true;
                    WordInfoContainsInSearchArray?.Invoke(this, containsArgs);
                    if (!containsArgs.Result)
                    {
                        ((Control)con).ForeColor = System.Drawing.Color.Red;
                    }
                    flowLayoutPanel1.Controls.Add((Control)con);
                }
            }
            flowLayoutPanel1.ResumeLayout();
            ResetHeight();
            flowLayoutPanel1.Visible = true;
        }

        /// <summary>
        /// Behaves like the array overload, but reads the lexems from a list.
        /// </summary>
        public void SetWords(List<string> lexemsList, WordInfoCollection collection)
        {
            if (HideFlowLayoutPanelOnResetInfos)
            {
                flowLayoutPanel1.Visible = false;
            }
            flowLayoutPanel1.SuspendLayout();
            ClearWords();
            for (int i = 0; i < lexemsList.Count; i++)
            {
                WordInfo info = collection.GetInfo(lexemsList[i]);
                if (info != null)
                {
                    IWordInfoControl con = ProduceInfoControl(info, DrawAsLabel);
                    WordInfoEventArgs containsArgs = new WordInfoEventArgs(info);
                    containsArgs.Result = true;
                    WordInfoContainsInSearchArray?.Invoke(this, containsArgs);
                    if (!containsArgs.Result)
                    {
                        ((Control)con).ForeColor = System.Drawing.Color.Red;
                    }
                    flowLayoutPanel1.Controls.Add((Control)con);
                }
            }
            flowLayoutPanel1.ResumeLayout();
            ResetHeight();
            flowLayoutPanel1.Visible = true;
        }

        /// <summary>
        /// For example, with Width 394, the default margin of 3 on each side and the 20-wide strip
        /// visible, the flow panel gets width 394-6-20=368 and left 3+20=23.
        /// </summary>
        public void ResetHeight()
        {
            flowLayoutPanel1.Width = this.Width - this.Margin.Horizontal;
            flowLayoutPanel1.Left = this.Margin.Left;
            if (ShowDetailButtonVisible)
            {
                flowLayoutPanel1.Width -= panel1.Width;
                flowLayoutPanel1.Left += panel1.Width;
            }
            flowLayoutPanel1.Top = this.Margin.Top;
            if (flowLayoutPanel1.Controls.Count == 0)
            {
                flowLayoutPanel1.Height = BUTTONS_HEIGHT + flowLayoutPanel1.Margin.Vertical;
            }
            else
            {
                // In flow order the last control sits on the lowest row, so its Bottom marks the
                // content's end. This needs the layout resumed first, which is why SetWords calls
                // this method after ResumeLayout.
                flowLayoutPanel1.Height = flowLayoutPanel1.Controls[flowLayoutPanel1.Controls.Count - 1].Bottom + flowLayoutPanel1.Margin.Bottom;
            }
            this.Height = flowLayoutPanel1.Top + flowLayoutPanel1.Height + this.Margin.Bottom;
            // Raised after this control's own height is set, so a listener can lay out its
            // siblings using the new size.
            OnResetHeight?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Every word control recomputes its info state, and every child, word control or not, is
        /// repainted immediately through Refresh.
        /// </summary>
        public void ResetButtonsState()
        {
            for (int i = 0; i < flowLayoutPanel1.Controls.Count; i++)
            {
                if (flowLayoutPanel1.Controls[i] is IWordInfoControl)
                {
                    ((IWordInfoControl)flowLayoutPanel1.Controls[i]).InvalidateInfo();
                }
                flowLayoutPanel1.Controls[i].Refresh();
            }
        }

        private void Vb_WordInfoDetail(object sender, WordInfoEventArgs e)
        {
            WordInfoDetail?.Invoke(this, e);
        }

        public Control GetWordInfoControl(WordInfo wordInfo)
        {
            foreach (Control con in flowLayoutPanel1.Controls)
            {
                // The first control whose Info matches is returned; null when no control matches.
                if (con is IWordInfoControl && ((IWordInfoControl)con).Info == wordInfo)
                {
                    return con;
                }
            }
            return null;
        }

        /// <summary>
        /// Gives the same height that ResetHeight assigns, without changing any sizes.
        /// </summary>
        public int GetRequiedHeight()
        {
            return flowLayoutPanel1.Top + flowLayoutPanel1.Height + this.Margin.Bottom;
        }

        /// <summary>
        /// A control whose Bottom passes the current threshold starts a new row. For example, with
        /// margins of 3 the first threshold is 22+3+3=28: bottoms of 25 and 25 stay on row 1, and a
        /// bottom of 50 makes row 2 with a new threshold of 53. An empty panel reports 1.
        /// </summary>
        public int GetRowCount()
        {
            int count = 1;
            int rowBottom = BUTTONS_HEIGHT + this.Margin.Top + this.Margin.Bottom;
            foreach (Control con in flowLayoutPanel1.Controls)
            {
                if (con.Bottom > rowBottom)
                {
                    count++;
                    rowBottom = con.Bottom + this.Margin.Bottom;
                }
            }
            return count;
        }

        private void btnExpand_Click(object sender, EventArgs e)
        {
            // The flag is set through the property so the icon changes before listeners are told.
            ShowDetail = !ShowDetail;
            OnShowDetailChanged?.Invoke(this, new EventArgs());
        }
    }
}
