/*
 * Turns typed or pasted text into query words shown as removable chips and runs the offer query.
 * Text flows from textBox1 through AddCondition into AddWordInfo(string), which asks
 * QueryProducer.AddLexem for a WordInfo and wraps it in a WordInfoLabel inside wordInfoSetCtrl1.
 * _addExceptionMode marks the next words as excluded. _ignoreQueryChangeEvent is raised while
 * several words are added at once. SetQueryProducer must run before any input, because the
 * handlers dereference QueryProducer without a null check. The chip row's width is recomputed
 * after each add or remove and on every resize.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using GingerCore;
using GingerWinForms;
using RaltaTec;
using RaltaTec.ZenlaToCore;

namespace PMLibWinForms
{
	public class InputWordInfoSetControl : UserControl
	{
		private Panel pnlButtons;

		private Button virtualButtonClear;

		private Panel panel1;

		private Button virtualButtonExecuteQuery;

		private Button virtualButtonPaste;

		private WordInfoSetCtrl wordInfoSetCtrl1;

		/// <summary>
		/// When true, AddWordInfo(string) passes excepted = true to AddLexem. AddCondition switches
		/// it back off after each batch of words.
		/// </summary>
		private bool _addExceptionMode;

		private OfferQueryProducer _queryProducer;

		/// <summary>
		/// True only while AddCondition or the paste handler add a batch of words. Outside code
		/// reads it through IgnoreQueryChangeEvent.
		/// </summary>
		private bool _ignoreQueryChangeEvent;

		private IContainer components;

		private Panel panel2;

		private VirtualButton virtualButtonModeExcept;

		private ToolTip toolTip1;

		private Panel panel3;

		private TextBoxCustomAutoComplete textBox1;

		/// <summary>
		/// The mode button is visible only while exception mode is on. Its image changes with the
		/// mode.
		/// </summary>
		private void SetAddExceptionMode(bool value)
		{
			_addExceptionMode = value;
			if (_addExceptionMode)
			{
				virtualButtonModeExcept.Image = (global::PMLibWinForms.Properties.Resources.minus_16);
				virtualButtonModeExcept.Visible = true;
			}
			else
			{
				virtualButtonModeExcept.Image = (global::PMLibWinForms.Properties.Resources.add_16);
				virtualButtonModeExcept.Visible = false;
			}
		}

		public InputWordInfoSetControl()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Adds the lexems of every active document to the text box suggestions inside a
		/// WaitBegin/WaitEnd pair. Unlike ResetSuggestions, it never clears existing suggestions,
		/// and passing null leaves them in place.
		/// </summary>
		public void SetQueryProducer(OfferQueryProducer value)
		{
			_queryProducer = value;
			if (_queryProducer != null)
			{
				IOfferDocument[] array = _queryProducer.Service.OfferDocuments.GetActiveDocuments().ToArray();
				((IGingerComponent)_queryProducer.Service).AppManager.WaitBegin("Заполняем слова для поиска");
				for (int i = 0; i < array.Length; i++)
				{
					textBox1.AddValues(array[i].IndexLexem.GetLexems());
				}
				((IGingerComponent)_queryProducer.Service).AppManager.WaitEnd();
			}
		}

		/// <summary>
		/// Clears first and then refills, so with no producer the suggestions end up empty.
		/// </summary>
		public void ResetSuggestions()
		{
			textBox1.ClearValues();
			if (_queryProducer != null)
			{
				base.Cursor = Cursors.WaitCursor;
				IOfferDocument[] array = _queryProducer.Service.OfferDocuments.GetActiveDocuments().ToArray();
				for (int i = 0; i < array.Length; i++)
				{
					textBox1.AddValues(array[i].IndexLexem.GetLexems());
				}
				base.Cursor = Cursors.Default;
			}
		}

		private void virtualButtonModeExcept_Click(object sender, EventArgs e)
		{
			SetAddExceptionMode(!_addExceptionMode);
		}

		/// <summary>
		/// Keeps the text box panel at its minimum width or more. For example, width 685, buttons
		/// 95, panel2 minimum 100 and margins totalling 6 give the chips at most 484 pixels.
		/// </summary>
		private void ResetWordInfoSetWidth()
		{
			wordInfoSetCtrl1.MaximumWidth = base.Width - panel2.MinimumSize.Width - pnlButtons.Width - base.Margin.Horizontal;
			wordInfoSetCtrl1.ResetWidth();
		}

		/// <summary>
		/// Returns null and adds no chip when AddLexem yields no word.
		/// </summary>
		private WordInfo AddWordInfo(string lexem)
		{
			WordInfo wordInfo = QueryProducer.AddLexem(lexem, _addExceptionMode);
			if (wordInfo != null)
			{
				AddWordInfo(wordInfo);
			}
			return wordInfo;
		}

		/// <summary>
		/// The chip font is two points larger than the text box font. Subscribing to WordInfoDetail
		/// lets an edited word re-run the query.
		/// </summary>
		private void AddWordInfo(WordInfo info)
		{
			WordInfoLabel wordInfoLabel = new WordInfoLabel();
			wordInfoLabel.Font = new Font(textBox1.Font.FontFamily, textBox1.Font.Size + 2f);
			wordInfoLabel.Info = info;
			wordInfoLabel.AutoSize = true;
			wordInfoLabel.TextAlign = ContentAlignment.MiddleLeft;
			wordInfoLabel.WordInfoDetail += InfoControl_WordInfoDetail;
			wordInfoSetCtrl1.AddWordInfoCtrl(wordInfoLabel);
			ResetWordInfoSetWidth();
		}

		/// <summary>
		/// The chip is redrawn and the query re-run only when the dialog returns true.
		/// </summary>
		private void InfoControl_WordInfoDetail(object sender, WordInfoEventArgs e)
		{
			if (QueryProducer.Service.EditWordInfoDialog(e.Info))
			{
				((IWordInfoControl)sender).InvalidateInfo();
				QueryProducer.Execute();
			}
		}

		/// <summary>
		/// Removes the sender's chip, shrinks the row and re-runs the query.
		/// </summary>
		private void InfoControl_Close(object sender, EventArgs e)
		{
			WordInfoCtrl wordInfoCtrl = sender as WordInfoCtrl;
			wordInfoSetCtrl1.RemoveWordInfoCtrl(wordInfoCtrl);
			ResetWordInfoSetWidth();
			QueryProducer.Execute();
		}

		public bool UseCustomAutoComplete
		{
			get
			{
				return textBox1.CustomAutoComplete;
			}
			set
			{
				textBox1.CustomAutoComplete = value;
			}
		}

		public bool UseAnyPartSearch
		{
			get
			{
				return textBox1.AnyPart;
			}
			set
			{
				textBox1.AnyPart = value;
			}
		}

		public OfferQueryProducer QueryProducer => _queryProducer;

		public bool IgnoreQueryChangeEvent => _ignoreQueryChangeEvent;

		private void InputWordInfoSetControl_Resize(object sender, EventArgs e)
		{
			ResetWordInfoSetWidth();
		}

		/// <summary>
		/// Empty text does nothing, and exception mode then stays as it was. Text containing a
		/// space is split by the default parser with synonyms kept, and each part becomes a word.
		/// For example, "pipe steel" can yield two chips.
		/// </summary>
		private void AddCondition()
		{
			if (!string.IsNullOrEmpty(textBox1.Text))
			{
				_ignoreQueryChangeEvent = true;
				if (textBox1.Text.Contains(" "))
				{
					string[] array = QueryProducer.Service.GetDefaultParser().Split(textBox1.Text, false);
					for (int i = 0; i < array.Length; i++)
					{
						AddWordInfo(array[i]);
					}
				}
				else
				{
					AddWordInfo(textBox1.Text);
				}
				_ignoreQueryChangeEvent = false;
				SetAddExceptionMode(value: false);
				textBox1.Text = string.Empty;
			}
		}

		/// <summary>
		/// With an empty box, Enter simply re-runs the query over the existing words.
		/// </summary>
		private void AddConditionAndExecuteQuery()
		{
			if (string.IsNullOrEmpty(textBox1.Text))
			{
				QueryProducer.Execute();
			}
			else
			{
				AddCondition();
				QueryProducer.Execute();
				SetAddExceptionMode(value: false);
				textBox1.Text = string.Empty;
			}
		}

		/// <summary>
		/// Takes the exclusion flag from the caller and ignores _addExceptionMode. It does not
		/// execute the query.
		/// </summary>
		public void AppendQueryLexem(string lexem, bool excepted)
		{
			WordInfo wordInfo = QueryProducer.AddLexem(lexem, excepted);
			if (wordInfo != null)
			{
				AddWordInfo(wordInfo);
			}
		}

		private void textBox1_KeyPress(object sender, KeyPressEventArgs e)
		{
		}

		private void textBox1_KeyDown_1(object sender, KeyEventArgs e)
		{
			// Enter and Space both commit the text and run the query. Suppressing the key press
			// keeps the space out of the box.
			if (e.KeyCode == Keys.Return)
			{
				e.SuppressKeyPress = true;
				AddConditionAndExecuteQuery();
				e.Handled = true;
			}
			else if (e.KeyCode == Keys.Space)
			{
				e.SuppressKeyPress = true;
				AddConditionAndExecuteQuery();
				e.Handled = true;
			}
			else if (e.KeyCode == Keys.OemMinus || e.KeyCode == Keys.Subtract)
			{
				// A minus typed into an empty box switches on exception mode instead of appearing
				// as text.
				if (string.IsNullOrEmpty(textBox1.Text))
				{
					e.SuppressKeyPress = true;
					SetAddExceptionMode(value: true);
					e.Handled = true;
				}
			}
			else if (e.KeyCode == Keys.Back)
			{
				// Backspace acts on chips only when the box is empty. Ctrl+Backspace removes all
				// words, while plain Backspace removes just the last one.
				if (string.IsNullOrEmpty(textBox1.Text))
				{
					e.SuppressKeyPress = true;
					if (e.Control)
					{
						wordInfoSetCtrl1.Clear();
						QueryProducer.Clear();
						ResetWordInfoSetWidth();
					}
					else if (QueryProducer.Count > 0)
					{
						// The last word is taken in producer order, its chip is found by
						// RemoveByInfo, and then the word itself is deleted.
						WordInfo info = QueryProducer[QueryProducer.Count - 1];
						wordInfoSetCtrl1.RemoveByInfo(info);
						info.Delete();
						ResetWordInfoSetWidth();
					}
					SetAddExceptionMode(value: false);
					e.Handled = true;
				}
			}
			else if (e.KeyCode == Keys.Add || e.KeyCode == Keys.Oemplus)
			{
				// Opens the detail dialog for the last chip without re-running the query
				// afterwards.
				if (wordInfoSetCtrl1.WordInfoControlsCount > 0)
				{
					QueryProducer.Service.EditWordInfoDialog(wordInfoSetCtrl1[wordInfoSetCtrl1.WordInfoControlsCount - 1].Info);
				}
			}
		}

		private void textBox1_KeyUp(object sender, KeyEventArgs e)
		{
		}

		private void virtualButtonExecuteQuery_Click(object sender, EventArgs e)
		{
			AddConditionAndExecuteQuery();
		}

		/// <summary>
		/// Empties both the chips and the producer without executing the query.
		/// </summary>
		private void virtualButtonClear_Click(object sender, EventArgs e)
		{
			wordInfoSetCtrl1.Clear();
			QueryProducer.Clear();
			ResetWordInfoSetWidth();
		}

		/// <summary>
		/// Replaces the current query with the clipboard words. The finally block resets the flag
		/// even if adding a word throws, and the query runs once at the end.
		/// </summary>
		private void virtualButtonPaste_Click(object sender, EventArgs e)
		{
			if (Clipboard.ContainsText())
			{
				wordInfoSetCtrl1.Clear();
				QueryProducer.Clear();
				string[] array = QueryProducer.Service.GetDefaultParser().Split(Clipboard.GetText(), false);
				_ignoreQueryChangeEvent = true;
				try
				{
					for (int i = 0; i < array.Length; i++)
					{
						// Drops any word that appears in none of the active documents.
						if (!QueryProducer.Service.OfferDocuments.IsLexemExistsInActiveDocuments(new string[] { array[i] }))
						{
							continue;
						}
						WordInfo wordInfo = QueryProducer.AddLexem(array[i], false);
						if (wordInfo != null)
						{
							// Key words start out selected and all other words unselected.
							if (wordInfo.IsKey)
							{
								wordInfo.SetSelectedSilence(true);
							}
							else
							{
								wordInfo.SetSelectedSilence(false);
							}
							AddWordInfo(wordInfo);
						}
					}
				}
				finally
				{
					_ignoreQueryChangeEvent = false;
				}
				QueryProducer.Execute();
			}
		}

		/// <summary>
		/// Choosing a suggestion behaves like pressing Enter.
		/// </summary>
		private void textBox1_OnTextValueSelect(object sender, EventArgs e)
		{
			AddConditionAndExecuteQuery();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Docks the three 30-pixel buttons to the right. The chip row is docked left, and panel2
		/// fills the remaining space with the hidden mode button and the text box.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.pnlButtons = new System.Windows.Forms.Panel();
			this.virtualButtonExecuteQuery = new System.Windows.Forms.Button();
			this.virtualButtonPaste = new System.Windows.Forms.Button();
			this.virtualButtonClear = new System.Windows.Forms.Button();
			this.panel1 = new System.Windows.Forms.Panel();
			this.panel2 = new System.Windows.Forms.Panel();
			this.panel3 = new System.Windows.Forms.Panel();
			this.textBox1 = new GingerWinForms.TextBoxCustomAutoComplete();
			this.virtualButtonModeExcept = new GingerWinForms.VirtualButton();
			this.wordInfoSetCtrl1 = new PMLibWinForms.WordInfoSetCtrl();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.pnlButtons.SuspendLayout();
			this.panel1.SuspendLayout();
			this.panel2.SuspendLayout();
			this.panel3.SuspendLayout();
			this.SuspendLayout();
			// 
			// pnlButtons
			// 
			this.pnlButtons.Controls.Add(this.virtualButtonExecuteQuery);
			this.pnlButtons.Controls.Add(this.virtualButtonPaste);
			this.pnlButtons.Controls.Add(this.virtualButtonClear);
			this.pnlButtons.Dock = System.Windows.Forms.DockStyle.Right;
			this.pnlButtons.Location = new System.Drawing.Point(590, 0);
			this.pnlButtons.Margin = new System.Windows.Forms.Padding(3, 10, 3, 10);
			this.pnlButtons.Name = "pnlButtons";
			this.pnlButtons.Size = new System.Drawing.Size(95, 28);
			this.pnlButtons.TabIndex = 1;
			// 
			// virtualButtonExecuteQuery
			// 
			this.virtualButtonExecuteQuery.BackColor = System.Drawing.SystemColors.ButtonFace;
			this.virtualButtonExecuteQuery.Dock = System.Windows.Forms.DockStyle.Right;
			this.virtualButtonExecuteQuery.FlatAppearance.BorderColor = System.Drawing.SystemColors.ButtonShadow;
			this.virtualButtonExecuteQuery.FlatAppearance.MouseDownBackColor = System.Drawing.SystemColors.ButtonShadow;
			this.virtualButtonExecuteQuery.FlatAppearance.MouseOverBackColor = System.Drawing.SystemColors.ButtonHighlight;
			this.virtualButtonExecuteQuery.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.virtualButtonExecuteQuery.Image = global::PMLibWinForms.Properties.Resources.view;
			this.virtualButtonExecuteQuery.Location = new System.Drawing.Point(5, 0);
			this.virtualButtonExecuteQuery.Name = "virtualButtonExecuteQuery";
			this.virtualButtonExecuteQuery.Size = new System.Drawing.Size(30, 28);
			this.virtualButtonExecuteQuery.TabIndex = 2;
			this.toolTip1.SetToolTip(this.virtualButtonExecuteQuery, "Отправить текст в поиск");
			this.virtualButtonExecuteQuery.UseVisualStyleBackColor = false;
			this.virtualButtonExecuteQuery.Click += new System.EventHandler(this.virtualButtonExecuteQuery_Click);
			// 
			// virtualButtonPaste
			// 
			this.virtualButtonPaste.BackColor = System.Drawing.SystemColors.ButtonFace;
			this.virtualButtonPaste.Dock = System.Windows.Forms.DockStyle.Right;
			this.virtualButtonPaste.FlatAppearance.BorderColor = System.Drawing.SystemColors.ButtonShadow;
			this.virtualButtonPaste.FlatAppearance.MouseDownBackColor = System.Drawing.SystemColors.ButtonShadow;
			this.virtualButtonPaste.FlatAppearance.MouseOverBackColor = System.Drawing.SystemColors.ButtonHighlight;
			this.virtualButtonPaste.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.virtualButtonPaste.Image = global::PMLibWinForms.Properties.Resources.clipboard;
			this.virtualButtonPaste.Location = new System.Drawing.Point(35, 0);
			this.virtualButtonPaste.Name = "virtualButtonPaste";
			this.virtualButtonPaste.Size = new System.Drawing.Size(30, 28);
			this.virtualButtonPaste.TabIndex = 1;
			this.toolTip1.SetToolTip(this.virtualButtonPaste, "Вставить из буфера обмена и разбить по словам");
			this.virtualButtonPaste.UseVisualStyleBackColor = false;
			this.virtualButtonPaste.Click += new System.EventHandler(this.virtualButtonPaste_Click);
			// 
			// virtualButtonClear
			// 
			this.virtualButtonClear.BackColor = System.Drawing.SystemColors.ButtonFace;
			this.virtualButtonClear.Dock = System.Windows.Forms.DockStyle.Right;
			this.virtualButtonClear.FlatAppearance.BorderColor = System.Drawing.SystemColors.ButtonShadow;
			this.virtualButtonClear.FlatAppearance.MouseDownBackColor = System.Drawing.SystemColors.ButtonShadow;
			this.virtualButtonClear.FlatAppearance.MouseOverBackColor = System.Drawing.SystemColors.ButtonHighlight;
			this.virtualButtonClear.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.virtualButtonClear.Image = global::PMLibWinForms.Properties.Resources.delete;
			this.virtualButtonClear.Location = new System.Drawing.Point(65, 0);
			this.virtualButtonClear.Name = "virtualButtonClear";
			this.virtualButtonClear.Size = new System.Drawing.Size(30, 28);
			this.virtualButtonClear.TabIndex = 0;
			this.toolTip1.SetToolTip(this.virtualButtonClear, "Очистить поиск");
			this.virtualButtonClear.UseVisualStyleBackColor = false;
			this.virtualButtonClear.Click += new System.EventHandler(this.virtualButtonClear_Click);
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.panel2);
			this.panel1.Controls.Add(this.wordInfoSetCtrl1);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel1.Location = new System.Drawing.Point(0, 0);
			this.panel1.MinimumSize = new System.Drawing.Size(100, 0);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(590, 28);
			this.panel1.TabIndex = 2;
			// 
			// panel2
			// 
			this.panel2.Controls.Add(this.panel3);
			this.panel2.Controls.Add(this.virtualButtonModeExcept);
			this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel2.Location = new System.Drawing.Point(40, 0);
			this.panel2.MinimumSize = new System.Drawing.Size(100, 0);
			this.panel2.Name = "panel2";
			this.panel2.Size = new System.Drawing.Size(550, 28);
			this.panel2.TabIndex = 3;
			// 
			// panel3
			// 
			this.panel3.Controls.Add(this.textBox1);
			this.panel3.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel3.Location = new System.Drawing.Point(25, 0);
			this.panel3.Name = "panel3";
			this.panel3.Padding = new System.Windows.Forms.Padding(0, 4, 0, 0);
			this.panel3.Size = new System.Drawing.Size(525, 28);
			this.panel3.TabIndex = 2;
			// 
			// textBox1
			// 
			this.textBox1.AnyPart = false;
			this.textBox1.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.SuggestAppend;
			this.textBox1.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.CustomSource;
			this.textBox1.CustomAutoComplete = false;
			this.textBox1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.textBox1.Location = new System.Drawing.Point(0, 4);
			this.textBox1.Name = "textBox1";
			this.textBox1.Size = new System.Drawing.Size(525, 20);
			this.textBox1.TabIndex = 3;
			this.textBox1.OnTextValueSelect += new System.EventHandler(this.textBox1_OnTextValueSelect);
			this.textBox1.KeyDown += new System.Windows.Forms.KeyEventHandler(this.textBox1_KeyDown_1);
			this.textBox1.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.textBox1_KeyPress);
			this.textBox1.KeyUp += new System.Windows.Forms.KeyEventHandler(this.textBox1_KeyUp);
			// 
			// virtualButtonModeExcept
			// 
			this.virtualButtonModeExcept.AutoWidth = false;
			this.virtualButtonModeExcept.Checked = false;
			this.virtualButtonModeExcept.ContentAlignment = System.Drawing.ContentAlignment.MiddleLeft;
			this.virtualButtonModeExcept.Dock = System.Windows.Forms.DockStyle.Left;
			this.virtualButtonModeExcept.Image = global::PMLibWinForms.Properties.Resources.add_16;
			this.virtualButtonModeExcept.ImageChecked = null;
			this.virtualButtonModeExcept.ImageFixedSize = false;
			this.virtualButtonModeExcept.Location = new System.Drawing.Point(0, 0);
			this.virtualButtonModeExcept.Name = "virtualButtonModeExcept";
			this.virtualButtonModeExcept.NormalAsLabel = false;
			this.virtualButtonModeExcept.SelectedFrameColor = System.Drawing.SystemColors.WindowText;
			this.virtualButtonModeExcept.Size = new System.Drawing.Size(25, 28);
			this.virtualButtonModeExcept.TabIndex = 1;
			this.virtualButtonModeExcept.UseChecking = false;
			this.virtualButtonModeExcept.Visible = false;
			this.virtualButtonModeExcept.Click += new System.EventHandler(this.virtualButtonModeExcept_Click);
			// 
			// wordInfoSetCtrl1
			// 
			this.wordInfoSetCtrl1.Dock = System.Windows.Forms.DockStyle.Left;
			this.wordInfoSetCtrl1.Location = new System.Drawing.Point(0, 0);
			this.wordInfoSetCtrl1.MaximumWidth = 500;
			this.wordInfoSetCtrl1.MinimumSize = new System.Drawing.Size(40, 0);
			this.wordInfoSetCtrl1.Name = "wordInfoSetCtrl1";
			this.wordInfoSetCtrl1.Size = new System.Drawing.Size(40, 28);
			this.wordInfoSetCtrl1.TabIndex = 2;
			// 
			// InputWordInfoSetControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.pnlButtons);
			this.MinimumSize = new System.Drawing.Size(300, 0);
			this.Name = "InputWordInfoSetControl";
			this.Size = new System.Drawing.Size(685, 28);
			this.Resize += new System.EventHandler(this.InputWordInfoSetControl_Resize);
			this.pnlButtons.ResumeLayout(false);
			this.panel1.ResumeLayout(false);
			this.panel2.ResumeLayout(false);
			this.panel3.ResumeLayout(false);
			this.panel3.PerformLayout();
			this.ResumeLayout(false);
		}
	}
}
