/*
 * Shows brands from a BrandsPMPresentation in a grid, lets the user copy the selected brand into a
 * local brand list, and opens the brand's site. SetAppManager is the entry point: it stores the
 * host manager, applies the configured properties, creates the presentation, binds it to the grid,
 * arranges the columns and subscribes to cell clicks. A click on the button column calls AddBrand,
 * which appends through the presentation's service and then moves the browser given to
 * SetDataBrowser to the new record. Filter text typed by the user becomes space-separated
 * quick-filter terms.
 */
using GingerCore;
using GingerCore.Config;
using GingerWinForms;
using RaltaTec.Models;
using System;
using System.Windows.Forms;

namespace PMLibWinForms
{
	[ConfigDisplayName("Подбор из брендов PM")]
	[ConfigDescription("Компонент таблицы для импорта бренда из базы PM")]
	public class PMBrandsBrowserHelperObjectListComponent : BrowserHelperObjectListComponent, IVisualGingerDataBrowserHelper, IVisualDataBrowserHelper, IVisualGingerElement, IDisposable, IGingerElement, IGingerComponent
	{
		/// <summary>
		/// Each of the four owned columns is created only while its field is null, so repeated
		/// calls add no duplicates. The append button is inserted at index 0, and the others are
		/// added after any columns the bound list already produced.
		/// </summary>
		private void insureAppendColumn()
		{
			if (_colAppendBrand == null)
			{
				_colAppendBrand = new DataGridViewButtonColumn();
				_colAppendBrand.Width = 30;
				_colAppendBrand.Text = "<<";
				_colAppendBrand.ToolTipText = "Добавить в справочник брендов";
				_colAppendBrand.UseColumnTextForButtonValue = true;
				_colAppendBrand.CellTemplate.ToolTipText = "Добавить в справочник брендов";
				Grid.Columns.Insert(0, _colAppendBrand);
			}

			if (_colBrandName == null)
			{
				_colBrandName = new DataGridViewTextBoxColumn();
				_colBrandName.HeaderText = "Название бренда";
				_colBrandName.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
				_colBrandName.DataPropertyName = nameof(BrandPM.ClearName);
				Grid.Columns.Add(_colBrandName);
			}

			if (_colCountry == null)
			{
				_colCountry = new DataGridViewTextBoxColumn();
				_colCountry.HeaderText = "Страна";
				_colCountry.Resizable = DataGridViewTriState.True;
				_colCountry.DataPropertyName = nameof(BrandPM.country);
				Grid.Columns.Add(_colCountry);
			}

			if (_colBrandSiteLink == null)
			{
				_colBrandSiteLink = new GingerWinForms.Grids.DataGridViewImageButtonColumn();
				_colBrandSiteLink.Resizable = DataGridViewTriState.False;
				_colBrandSiteLink.Image = GingerWinForms.Properties.Resources.earth;
				_colBrandSiteLink.CellTemplate.ToolTipText = "Открыть сайт бренда или производителя";
				_colBrandSiteLink.Width = 30;
				Grid.Columns.Add(_colBrandSiteLink);
			}
		}

		/// <summary>
		/// Runs after SetList so that every column generated from the bound presentation exists. It
		/// places the owned columns at display positions 0 to 3 and hides all the others.
		/// </summary>
		private void resetColumns()
		{
			insureAppendColumn();
			foreach (DataGridViewColumn column in Grid.Columns)
			{
				if (column.Equals(_colAppendBrand))
					column.DisplayIndex = 0;
				else if (column.Equals(_colBrandName))
					column.DisplayIndex = 1;
				else if (column.Equals(_colCountry))
					column.DisplayIndex = 2;
				else if (column.Equals(_colBrandSiteLink))
					column.DisplayIndex = 3;
				else
					column.Visible = false;
			}
		}

		protected override void FilterTextChanged(string filterText)
		{
			// Empty or whitespace-only text clears the filter and turns filtering off, rather than
			// filtering on no terms.
			if (string.IsNullOrWhiteSpace(filterText))
			{
				_brandsPresentation.Filter.Clear(true);
				_brandsPresentation.Filtered = false;
				return;
			}

			// For example, "red  rose" gives ["red", "rose"]; RemoveEmptyEntries drops the blank
			// left by the double space.
			string[] filters = filterText.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			_brandsPresentation.Filter.QuickFilter(filters);
			_brandsPresentation.Filtered = true;
		}

		private ConfigGingerComponent _config;

		private BrandsPMPresentation _brandsPresentation;
		private IVisualGingerDataBrowser _localBrandsBrowser;

		/// <summary>
		/// Filled from configuration by the Apply call in SetAppManager, then used there to create
		/// the presentation, which must be a BrandsPMPresentation.
		/// </summary>
		[Configurable(typeof(ConfigDataPresentation))]
		[SelectType(typeof(BrandsPMPresentation))]
		public int BrandsPMDataListPresentationID { get; set; }

		#region Grid Columns

		private DataGridViewButtonColumn _colAppendBrand;
		private DataGridViewTextBoxColumn _colBrandName;
		private DataGridViewTextBoxColumn _colCountry;
		private GingerWinForms.Grids.DataGridViewImageButtonColumn _colBrandSiteLink;

		#endregion

		#region IVisualGingerElement

		public VisualElementLocation LocationInContainer { get { return VisualElementLocation.Top; } }
		public bool Closeable { get { return true; } }
		/// <summary>
		/// Until SetAppManager has stored a matching config, _config is null and these return an
		/// empty string or 0.
		/// </summary>
		public String Caption { get { return _config?.DisplayName ?? String.Empty; } }
		public int ConfigID { get { return _config?.ID ?? 0; } }

		#endregion

		#region IVisualGingerDataBrowserHelper

		public void BrowserPositionChanged(int rowIndex) { }

		#endregion

		#region IGingerElement

		public String GetDescription() { return _config?.Description ?? String.Empty; }
		public String GetDisplayName() { return _config?.DisplayName ?? String.Empty; }

		#endregion
		#region IDisposable

		public void Release()
		{
			if (AppManager != null)
				AppManager = null;
		}

		#endregion

		#region IGingerComponent

		/// <summary>
		/// Apply must run before CreateDataPresentation because it sets
		/// BrandsPMDataListPresentationID. Returns false for a null manager, for a config that is
		/// not a ConfigGingerComponent (after reporting it), or when the presentation is not a
		/// BrandsPMPresentation.
		/// </summary>
		public bool SetAppManager(GingerAppManager value, ConfigItem config)
		{
			AppManager = value;
			if (AppManager == null)
				return false;

			_config = config as ConfigGingerComponent;
			if (_config == null)
			{
				AppManager.SendConfigurationError(this, config);
				return false;
			}
			_config
					.GetExtendedConfigProperties()
					.Apply(this);

			_brandsPresentation = AppManager.CreateDataPresentation(BrandsPMDataListPresentationID) as BrandsPMPresentation;
			if (_brandsPresentation == null) return false;

			SetList(_brandsPresentation);
			resetColumns();

			// Subscribed only after _brandsPresentation is set, so the handler can rely on it.
			Grid.CellContentClick += Grid_CellContentClick;

			return true;
		}

		private void Grid_CellContentClick(object sender, DataGridViewCellEventArgs e)
		{
			// AddBrand takes its row from Grid.CurrentCell, not from e.RowIndex.
			if (Grid.Columns[e.ColumnIndex].Equals(_colAppendBrand))
			{
				AddBrand();
				return;
			}

			if (Grid.Columns[e.ColumnIndex].Equals(_colBrandSiteLink))
			{
				// originalLink is tried before link; when both are blank, nothing is opened.
				BrandPM brandPM = _brandsPresentation.GetBrandPM(e.RowIndex);
				if (!string.IsNullOrWhiteSpace(brandPM.originalLink))
				{
					ShellUtils.OpenFile(brandPM.originalLink);
					return;
				}
				if (!string.IsNullOrWhiteSpace(brandPM.link))
				{
					ShellUtils.OpenFile(brandPM.link);
					return;
				}
			}
		}


		#endregion

		#region IVisualGingerDataBrowser

		public bool SetDataBrowser(IVisualGingerDataBrowser browser)
		{
			_localBrandsBrowser = browser;
			return true;
		}

		#endregion

		/// <summary>
		/// Does nothing when there is no current cell or the row maps to no brand. The local
		/// browser is moved to localID only when the append succeeds and the browser implements
		/// ILocatable.
		/// </summary>
		public void AddBrand()
		{
			if (Grid.CurrentCell == null)
				return;

			int rowIndex = Grid.CurrentCell.RowIndex;
			BrandPM brandPM = _brandsPresentation.GetBrandPM(rowIndex);
			if (brandPM == null)
				return;

			if (_brandsPresentation.ServiceParfume.AppendBrandPMToLocal(brandPM, out int localID))
			{
				if (_localBrandsBrowser is ILocatable locatableBrowser)
					locatableBrowser.LocateKeyValue(localID);
			}
		}

		/// <summary>
		/// The explicit interface member forwards to the inherited SetFocusToFirst.
		/// </summary>
		void IVisualDataBrowserHelper.SetFocusToFirst() => SetFocusToFirst();
		GingerCore.GingerAppManager IGingerComponent.AppManager { get => AppManager; }
	}
}
