/*
 * Shows a row of word controls inside a FlowLayoutPanel that sits in the right half of a
 * SplitContainer, whose left half holds two scroll buttons. Every add or remove goes through
 * ResetWidth, which totals the items' widths and either shrinks the whole control to fit them or
 * caps it at MaximumWidth and shows the scroll buttons. Scrolling moves the panel's Left rather
 * than using scroll bars. Subscribers are told after each add, each removal through
 * RemoveWordInfoCtrl, and each Clear, always after the layout has been recalculated.
 */
using RaltaTec.ZenlaToCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using RaltaTec;

namespace PMLibWinForms
{
    public partial class WordInfoSetCtrl : UserControl
    {
        /// <summary>
        /// Upper bound for the control's width; once the content is this wide or wider, the strip
        /// stops growing and switches to scroll mode.
        /// </summary>
        public int MaximumWidth { get; set; } = 500;

        public event EventHandler<WordInfoEventArgs> WordInfoAdded;
        public event EventHandler<WordInfoEventArgs> WordInfoRemoved;
        public event EventHandler Cleared;

        public WordInfoSetCtrl()
        {
            InitializeComponent();
        }

        int GetWodInfosContentWidth()
        {
            //чтобы margin флово лаяута был всегда, добавляем стартовое значение слева
            int result = flowLayoutPanel1.Margin.Left;

            for (int i = 0; i < flowLayoutPanel1.Controls.Count; i++)
            {
                // For example, with a panel left margin of 3 and two items 50 and 60 wide, each
                // with 3+3 horizontal margin, the total is 3 + 56 + 66 = 125.
                result += flowLayoutPanel1.Controls[i].Width + flowLayoutPanel1.Controls[i].Margin.Horizontal;
            }
            return result;
        }


        void InvalidateScrollPanelVisible()
        {
            //смотрим, надо ли показать кнопки прокрутки
            if (flowLayoutPanel1.Width < splitContainer1.Panel2.Width + splitContainer1.Panel2.Margin.Horizontal)
            {
                // Content fits in the visible area, so the button panel is hidden.
                splitContainer1.Panel1Collapsed = true;
            }
            else
            {
                splitContainer1.Panel1Collapsed = false;
                InvalidateScrollButtonsEnable();
            }
        }

        void InvalidateScrollButtonsEnable()
        {
            // Left scrolling is possible only while the panel's start is hidden past the left
            // margin; right scrolling only while its end reaches beyond the right edge.
            virtualButtonScrollLeft.Enabled = flowLayoutPanel1.Left < splitContainer1.Panel2.Margin.Left;
            virtualButtonScrollRight.Enabled = flowLayoutPanel1.Right > splitContainer1.Panel2.Width - splitContainer1.Panel2.Margin.Right;
        }

        IWordInfoControl GetWIControl(int index)
        {
            // Throws if the index is out of range or the child does not implement
            // IWordInfoControl.
            return (IWordInfoControl)flowLayoutPanel1.Controls[index];
        }

        #region Scrolling

        void ScrollLeft()
        {
            // Jumps straight to the first item rather than stepping, and does nothing if the start
            // is already visible.
            if (flowLayoutPanel1.Left < splitContainer1.Panel2.Margin.Left)
            {
                flowLayoutPanel1.Left = splitContainer1.Panel2.Margin.Left;
                flowLayoutPanel1.Invalidate(true);
            }
        }

        void ScrollRight()
        {
            //смещается к правой границе
            flowLayoutPanel1.Left =
                splitContainer1.Panel2.Width - splitContainer1.Panel2.Margin.Right - flowLayoutPanel1.Width;
            flowLayoutPanel1.Invalidate(true);
        }

        #endregion


        //пересчитывает ширину контрола и положение панели, обновляется splitContainer
        public void ResetWidth()
        {
            flowLayoutPanel1.Width = GetWodInfosContentWidth();
            if (flowLayoutPanel1.Width < MaximumWidth)
            {
                //меньше, чем maximum, кнопки не нужны
                splitContainer1.Panel1Collapsed = true;
                flowLayoutPanel1.Left = flowLayoutPanel1.Margin.Left;
                // With 125 of content and a 3/3 margin, the control becomes 131 wide.
                Width = flowLayoutPanel1.Width + flowLayoutPanel1.Margin.Horizontal;

            }
            else
            {
                splitContainer1.Panel1Collapsed = false;
                Width = MaximumWidth;
                //больше, чем максимум, ресайзить надо
                flowLayoutPanel1.Left = splitContainer1.Panel2.Width - flowLayoutPanel1.Width - flowLayoutPanel1.Margin.Right;
            }
            flowLayoutPanel1.Invalidate(true);
        }

        public void AddWordInfoCtrl(WordInfoCtrl ctrl)
        {
            // Fits the item to the panel's inner height so the single row never wraps or clips.
            ctrl.Height = flowLayoutPanel1.Height - flowLayoutPanel1.Margin.Vertical;
            flowLayoutPanel1.Controls.Add(ctrl);
            ResetWidth();

            // Raised after ResetWidth, so handlers already see the new width.
            if (WordInfoAdded != null)
                WordInfoAdded(this, new WordInfoEventArgs(ctrl.Info));
        }

        public void AddWordInfoCtrl(WordInfoLabel ctrl)
        {
            //проводим расчет и обновляем тултип
            if (ctrl.Info.OutputWords.Count > 0)
            {
                StringBuilder text = new StringBuilder();
                for (int i = 0; i < ctrl.Info.OutputWords.Count; i++)
                {
                    // Joins the output words with commas, then adds the click hints on the lines
                    // below.
                    if (i > 0) text.Append(", ");
                    text.Append(ctrl.Info.OutputWords[i]);
                }

                text.Append("\r\nЛевый клик - включить / включить условие");
                text.Append("\r\nПравый клик - добавить / изменить правило и синонимы");

                toolTip1.SetToolTip(ctrl, text.ToString());
            }

            flowLayoutPanel1.Controls.Add(ctrl);
            ResetWidth();

            if (WordInfoAdded != null)
                WordInfoAdded(this, new WordInfoEventArgs(ctrl.Info));
        }

        public void AddWordInfoCtrl(WordInfoButton btn)
        {
            flowLayoutPanel1.Controls.Add(btn);
            ResetWidth();

            if (WordInfoAdded != null)
                WordInfoAdded(this, new WordInfoEventArgs(btn.Info));
        }

        public void RemoveWordInfoCtrl(IWordInfoControl ctrl)
        {
            for (int i = 0; i < flowLayoutPanel1.Controls.Count; i++)
            {
                // Compares by reference equality of the control unless Equals is overridden.
                if (flowLayoutPanel1.Controls[i].Equals(ctrl))
                {
                    // Clears the tooltip of the removed control only.
                    toolTip1.SetToolTip(flowLayoutPanel1.Controls[i], null);

                    // The info is read before Dispose so the event can still carry it.
                    WordInfo info = ctrl.Info;
                    Control removingControl = flowLayoutPanel1.Controls[i];
                    flowLayoutPanel1.Controls.Remove(removingControl);
                    removingControl.Dispose();
                    ResetWidth();

                    if (WordInfoRemoved != null)
                        WordInfoRemoved(this, new WordInfoEventArgs(info));

                    // Only the first match is removed and reported.
                    break;
                }
            }
        }

        public int WordInfoControlsCount
        {
            get { return flowLayoutPanel1.Controls.Count; }
        }

        public IWordInfoControl this[int index]
        {
            get { return GetWIControl(index); }
        }

        public void RemoveByInfo(WordInfo info)
        {
            //делаю обход с конца, чтобы не перепрыгнуть элемент при удалении
            for (int i = flowLayoutPanel1.Controls.Count - 1; i >= 0; i--)
            {
                // Removes every control whose Info matches, calls ResetWidth once at the end and
                // raises no WordInfoRemoved.
                if (((IWordInfoControl)flowLayoutPanel1.Controls[i]).Info.Equals(info))
                {
                    Control removingControl = flowLayoutPanel1.Controls[i];
                    flowLayoutPanel1.Controls.Remove(removingControl);
                    removingControl.Dispose();
                }
            }
            ResetWidth();
        }

        public void Clear()
        {
            toolTip1.RemoveAll();
            //делаю обход с конца, чтобы не перепрыгнуть элемент при удалении
            //причем не прямой обход по количеству, чтобы не делать больше одного вызова resetwidth
            for (int i = flowLayoutPanel1.Controls.Count - 1; i >= 0; i--)
            {
                Control removingControl = flowLayoutPanel1.Controls[i];
                flowLayoutPanel1.Controls.Remove(removingControl);
                removingControl.Dispose();
            }
            ResetWidth();

            // Copying the delegate to a local avoids a race if a subscriber detaches between the
            // null check and the call.
            EventHandler handler = Cleared;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        public int GetRequiedWidth()
        {
            // Adds the button panel width, which is 40 in the designer, so 125 of content needs
            // 165.
            return GetWodInfosContentWidth() + splitContainer1.SplitterDistance;
        }

        #region Events

        private void virtualButtonScrollLeft_Click(object sender, EventArgs e)
        {
            ScrollLeft();
        }

        private void virtualButtonScrollRight_Click(object sender, EventArgs e)
        {
            ScrollRight();
        }

        private void flowLayoutPanel1_Paint(object sender, PaintEventArgs e)
        {
        }

        #endregion
    }
}
