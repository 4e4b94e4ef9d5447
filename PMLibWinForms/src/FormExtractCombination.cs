/*
 * Shows the words of a name as check boxes and returns the checked ones joined by spaces, keeping
 * OK disabled until at least two words, or one when AllowSelectSingleLexem is set, are checked.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using GingerWinForms;

namespace PMLibWinForms
{
    /// <summary>
    /// Выделение сочетания слов из названия: отмеченные слова в порядке названия
    /// </summary>
    public class FormExtractCombination : Form
    {
        private CheckedListBox clbWords;
        private PanelDialogResult pnlResult;

        public FormExtractCombination()
        {
            Text = "Выделение сочетания слов";
            StartPosition = FormStartPosition.CenterScreen;
            MinimizeBox = false;
            MaximizeBox = false;
            ClientSize = new System.Drawing.Size(320, 300);
            clbWords = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true };
            pnlResult = new PanelDialogResult { Dock = DockStyle.Bottom, Height = 35 };
            Controls.Add(clbWords);
            Controls.Add(new Label { Text = "Отметьте слова сочетания", Dock = DockStyle.Top });
            Controls.Add(pnlResult);
            // ItemCheck fires before CheckedItems changes, so the count is corrected by the new
            // state: with two checked, unchecking one gives 2 - 1 = 1.
            clbWords.ItemCheck += (s, e) => ResetOkEnabled(clbWords.CheckedItems.Count + (e.NewValue == CheckState.Checked ? 1 : -1));
            ResetOkEnabled(0);
        }

        private void ResetOkEnabled(int checkedCount)
        {
            pnlResult.ButtonOK.Enabled = checkedCount >= (AllowSelectSingleLexem ? 1 : 2);
        }

        /// <summary>
        /// Разрешен выбор одного слова (перевод), иначе сочетание - не менее двух слов
        /// </summary>
        public bool AllowSelectSingleLexem { get; set; }

        public string InputName
        {
            set
            {
                clbWords.Items.Clear();
                // Splits on single spaces and drops empties, so "a  b" gives two words; null gives
                // an empty list.
                clbWords.Items.AddRange((value ?? string.Empty).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
                ResetOkEnabled(0);
            }
        }

        public string SelectedText
        {
            // CheckedItems follows list order, so the words come back in name order whatever order
            // they were ticked in.
            get { return string.Join(" ", clbWords.CheckedItems.Cast<string>()); }
        }
    }
}
