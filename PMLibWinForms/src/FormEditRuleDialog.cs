/*
 * Edits one word rule through a copy: the InfoOriginal setter loads the input word, its synonyms,
 * category, comparison mode and key flag into the controls, and InfoModified clones the stored
 * WordInfo and writes the edited values into the clone. SetAutoCompleteLexems and SetCategories
 * only supply suggestions. InfoOriginal must be set before Remove is clicked or InfoModified is
 * read, since both use _info.
 */
using System;
using System.Windows.Forms;
using GingerWinForms;
using RaltaTec;
using RaltaTec.ZenlaToCore;

namespace PMLibWinForms
{
    /// <summary>
    /// Редактор правила слова: синонимы (выходные слова), категория, способ сравнения и признак ключевого слова.
    /// Исходное правило не меняется, результат - его измененная копия
    /// </summary>
    public class FormEditRuleDialog : Form
    {
        private WordInfo _info;
        private Label lblWord = new Label { Dock = DockStyle.Top, Height = 24, Font = new System.Drawing.Font(Control.DefaultFont, System.Drawing.FontStyle.Bold) };
        private ListBox lbSynonims = new ListBox { Dock = DockStyle.Fill };
        private TextBox tbSynonim = new TextBox { Dock = DockStyle.Fill, AutoCompleteMode = AutoCompleteMode.SuggestAppend, AutoCompleteSource = AutoCompleteSource.CustomSource };
        private ComboBox cbCategory = new ComboBox { Dock = DockStyle.Top };
        private ComboBox cbBehaviour = new ComboBox { Dock = DockStyle.Top, DropDownStyle = ComboBoxStyle.DropDownList };
        private CheckBox chkKey = new CheckBox { Text = "Ключевое слово", Dock = DockStyle.Top };

        public FormEditRuleDialog()
        {
            ClientSize = new System.Drawing.Size(360, 360);
            MinimizeBox = false;
            MaximizeBox = false;
            // Only these three comparison modes are offered; if the rule's own mode is not among
            // them nothing is selected and InfoModified keeps that mode.
            cbBehaviour.Items.AddRange(new object[] { InputLexemBehaviour.startWith, InputLexemBehaviour.wholeWord, InputLexemBehaviour.contains });
            Panel pnlAdd = new Panel { Dock = DockStyle.Bottom, Height = 26 };
            Button btnAdd = new Button { Text = "Добавить", Dock = DockStyle.Right, Width = 80 };
            Button btnRemove = new Button { Text = "Удалить", Dock = DockStyle.Right, Width = 80 };
            pnlAdd.Controls.Add(tbSynonim);
            pnlAdd.Controls.Add(btnAdd);
            // Remove is added last among the right-docked buttons, so it takes the far right edge
            // with Add to its left.
            pnlAdd.Controls.Add(btnRemove);
            btnAdd.Click += (s, e) => AddSynonim(tbSynonim.Text);
            btnRemove.Click += (s, e) => RemoveSelectedSynonim();
            Controls.Add(lbSynonims);
            Controls.Add(pnlAdd);
            Controls.Add(new Label { Text = "Синонимы", Dock = DockStyle.Top, Height = 18 });
            Controls.Add(chkKey);
            Controls.Add(cbBehaviour);
            Controls.Add(new Label { Text = "Сравнение", Dock = DockStyle.Top, Height = 18 });
            Controls.Add(cbCategory);
            Controls.Add(new Label { Text = "Категория", Dock = DockStyle.Top, Height = 18 });
            Controls.Add(lblWord);
            Controls.Add(new PanelDialogResult { Dock = DockStyle.Bottom, Height = 35 });
        }

        private void AddSynonim(string value)
        {
            value = value.Trim();
            // Input is trimmed; blank text and exact duplicates (compared case-sensitively) are
            // ignored and left in the box, which is cleared only after a successful add.
            if (value.Length == 0 || lbSynonims.Items.Contains(value))
                return;
            lbSynonims.Items.Add(value);
            tbSynonim.Text = string.Empty;
        }

        // входное слово из синонимов не удаляется
        private void RemoveSelectedSynonim()
        {
            // Whether an entry may go is asked of _info by its list position; with no selection or
            // a refusal the list stays as it is.
            if (lbSynonims.SelectedIndex < 0 || !_info.CanRemoveOutputWord(lbSynonims.SelectedIndex))
                return;
            lbSynonims.Items.RemoveAt(lbSynonims.SelectedIndex);
        }

        public void SetAutoCompleteLexems(string[] lexems)
        {
            // Suggestions accumulate across calls; nothing is cleared first.
            tbSynonim.AutoCompleteCustomSource.AddRange(lexems);
        }

        public void SetCategories(string[] categories)
        {
            // The category box is editable, so these are choices offered, not a limit on what can
            // be typed.
            cbCategory.Items.AddRange(categories);
        }

        public WordInfo InfoOriginal
        {
            get { return _info; }
            set
            {
                _info = value;
                lblWord.Text = _info.InputWord;
                // Only the rule's own data is replaced here; the suggested categories and
                // autocomplete words stay.
                lbSynonims.Items.Clear();
                foreach (string s in _info.OutputWords)
                    lbSynonims.Items.Add(s);
                cbCategory.Text = _info.WordCategory;
                cbBehaviour.SelectedItem = _info.Behaviour;
                chkKey.Checked = _info.IsKey;
            }
        }

        public WordInfo InfoModified
        {
            get
            {
                WordInfo res = _info.Clone();
                res.Behaviour = cbBehaviour.SelectedItem == null ? _info.Behaviour : (InputLexemBehaviour)cbBehaviour.SelectedItem;
                res.OutputWords.Clear();
                foreach (string s in lbSynonims.Items)
                    res.OutputWords.Add(s);
                // A blank or whitespace category is stored as null rather than an empty string.
                res.WordCategory = string.IsNullOrWhiteSpace(cbCategory.Text) ? null : cbCategory.Text;
                // The key flag goes through RememberSelection instead of a property assignment.
                res.RememberSelection(chkKey.Checked);
                return res;
            }
        }
    }
}
