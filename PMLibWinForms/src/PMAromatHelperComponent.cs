/*
 * Shows a fragrance card in a side panel: it works out a fragrance id, fetches that fragrance's
 * info from the catalogue service and fills the labels, the note text box and the picture.
 * SetAppManager must run first. It applies the configuration, resolves the service and both entity
 * managers, and clears the card. The id then comes from one of two places. Reload reads it from
 * the global context, where a product's fragrance (found by a scalar command) wins over a directly
 * selected fragrance. BrowserPositionChanged reads it from the current data-browser row, once
 * SetDataBrowser has subscribed. Both paths end in LoadAromat, and _currentAromatID remembers the
 * id on screen.
 */
using GingerCore;
using RaltaTec;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using GingerCore.Config;
using GingerWinForms;
using PMLibWinForms.Properties;

namespace PMLibWinForms
{
	[ConfigDisplayName("Подсказка Аромат PM")]
	public class PMAromatHelperComponent : UserControl, IVisualGingerComponent, IVisualGingerDataBrowserHelper, IHelper
	{
		private ConfigGingerComponent _config;	

		private MobilePMService _service;
		private IEntityManager _pmAromatEntity;
		private IEntityManager _productEntity;
		
		/// <summary>
		/// Id of the fragrance on screen, with 0 meaning none. GetParametersTitle checks it for 0,
		/// and Reload compares against it so that an unchanged id does not reload the card.
		/// </summary>
		private int _currentAromatID;
		private bool _listenContextEnabled;
		private IVisualGingerDataBrowser _dataBrowser;
		
		private bool _pictureNativeSize;	

		private IContainer components;
		private Label lblAromatName;
		private ImageList imageList1;
		private Label lblSex;
		private Label lblYear;
		private Label lblCountry;
		private PictureBox pictureBox1;
		private Label lblJumpFrag;
		private Label lblImageLoad;
		private Button btnSettingsEdit;
		private TextBox textBoxPyramid;

		/// <summary>
		/// True shows the image at its own size, centred. False scales it to fit the box while
		/// keeping its proportions.
		/// </summary>
		private void SetPictureNativeSize(bool val)
		{
			_pictureNativeSize = val;
			if (_pictureNativeSize)
			{
				pictureBox1.SizeMode = PictureBoxSizeMode.CenterImage;
			}
			else
			{
				pictureBox1.SizeMode = PictureBoxSizeMode.Zoom;
			}
		}

		/// <summary>
		/// Returns empty when info is null or has no full image link. Otherwise the box width picks
		/// the link: under 300 pixels gives the small link, so the designer width of 404 gives the
		/// full one. The width is read only at load time, so resizing later does not switch images.
		/// </summary>
		private string GetPictureUrl(PMAromatInfo info)
		{
			if (info == null)
				return string.Empty;

			// широкий компонент - показывается полное изображение, иначе показывается маленькое
			string imgLink = string.IsNullOrWhiteSpace(info.linkToimage) ? string.Empty : (pictureBox1.Width < 300 ? info.linkToimageSmall : info.linkToimage);

			return imgLink;
		}

		private void LoadPictire(PMAromatInfo info)
		{
			if (info == null)
			{
				// нет информации - пустое изображение
				pictureBox1.Image = null;
				return;
			}

			string imgLink = GetPictureUrl(info);

			// изображения нет - пустое изображение
			if (string.IsNullOrWhiteSpace(imgLink))
			{
				pictureBox1.Image = null;
				return;
			}
			
			// LoadAsync returns at once and the picture appears when the download finishes, so the
			// network fetch does not block the UI thread.
			pictureBox1.LoadAsync(imgLink);
		}

		private void LoadPyramid(PMAromatInfo info)
		{
			if (info == null)
			{
				textBoxPyramid.Text = string.Empty;
				return;
			}

			// Lines are joined with "\r\n" because a multiline TextBox breaks lines only on that
			// pair. Empty note groups are skipped, so only notesStart and notesEnd give two lines.
			// The Шлейф line gets no trailing break.
			var S = new System.Text.StringBuilder();

			if (!string.IsNullOrEmpty(info.notesStart))
			{
				S.Append("Верхние ноты: ");
				S.Append(info.notesStart);
				S.Append('\r');
				S.Append('\n');
			}

			if (!string.IsNullOrEmpty(info.notesMid))
			{
				S.Append("Средние ноты: ");
				S.Append(info.notesMid);
				S.Append('\r');
				S.Append('\n');
			}

			if (!string.IsNullOrEmpty(info.notesEnd))
			{
				S.Append("Шлейф: ");
				S.Append(info.notesEnd);
			}

			textBoxPyramid.Text = S.ToString();
		}

		/// <summary>
		/// Null clears every field and hides both link labels. Non-null fills the texts, then
		/// either shows the picture placeholder or starts the picture load, depending on
		/// HidePicture.
		/// </summary>
		private void ResetAromat(PMAromatInfo info)
		{
			if (info == null)
			{
				lblAromatName.Text = string.Empty;
				lblSex.Text = string.Empty;
				lblYear.Text = string.Empty;
				lblYear.Text = string.Empty;
				pictureBox1.Image = null;
				lblImageLoad.Tag = null;
				lblImageLoad.Visible = false;
				lblJumpFrag.Tag = null;
				lblJumpFrag.Visible = false;
				lblCountry.Text = string.Empty;
				textBoxPyramid.Text = string.Empty;
				return;
			}

			lblAromatName.Text = string.Format("{0} {1}", info.designer, info.name);
			lblSex.Text = info.sex;
			lblYear.Text = info.year;
			lblYear.Text = info.year;
			
			// The placeholder covers the picture box and keeps info in its Tag, so
			// lblImageLoad_Click can load the image on demand.
			if (HidePicture)
			{
				pictureBox1.Image = null;
				lblImageLoad.Tag = info;
				lblImageLoad.Visible = true;
				lblImageLoad.BringToFront();
			}
			else
			{
				lblImageLoad.Visible = false;
				LoadPictire(info);
			}

			// For non-null info the download label is always shown and carries info in its Tag.
			// Its text counts the extra images, so 3 entries in addImage give "Скачать это и еще 3
			// изображений".
			if (info.addImage.Count > 0)
			{
				lblJumpFrag.Tag = info;
				lblJumpFrag.Text = string.Format("Скачать это и еще {0} изображений", info.addImage.Count);
				lblJumpFrag.Visible = true;
			}
			else
			{
				lblJumpFrag.Tag = info;
				lblJumpFrag.Text = @"Скачать";
				lblJumpFrag.Visible = true;
			}

			lblCountry.Text = info.country;
			LoadPyramid(info);
		}

		/// <summary>
		/// The service call runs synchronously on the UI thread. A null result goes to ResetAromat,
		/// which treats it as clearing the card.
		/// </summary>
		private void LoadAromat(int aromatID)
		{
			PMAromatInfo info = _service.GetAromatInfo(aromatID);
			ResetAromat(info);
		}

		/// <summary>
		/// Fragrance key field first, then the product key field. A manager that was not resolved
		/// adds nothing, so the array can be empty.
		/// </summary>
		private string[] GetParameterNames()
		{
			// имена параметров - имена полей, фильтрующие по идентификатору
			var names = new List<string>();

			if (_pmAromatEntity != null)
				names.Add(_pmAromatEntity.Config.KeyDataPropertyName);

			if (_productEntity != null)
				names.Add(_productEntity.Config.KeyDataPropertyName);

			return names.ToArray();
		}

		public PMAromatHelperComponent()
		{
			InitializeComponent();

			// The underlined font and hand cursor make the placeholder read as a link.
			lblImageLoad.Font = new Font(Font, FontStyle.Underline);
			lblImageLoad.Cursor = Cursors.Hand;
		}

		#region IGingerComponent

		public bool Closeable { get { return true; } }
		public string Caption { get { return @"Карточка аромата"; } }

		public int ConfigID { get { return _config.ID; } }

		public GingerAppManager AppManager { get; private set; }

		[Configurable(typeof(ConfigService))]
		[SelectType(typeof(MobilePMService))]
		public int PMServiceID { get; set; }

		[Configurable(typeof(ConfigEntityInfo))]
		public int EntityInfoAromatPM { get; set; }

		[Configurable(typeof(ConfigEntityInfo))]
		public int EntityProduct {get;set;}

		[Configurable(typeof(ConfigCommand))]
		[ConfigCommandMethod(GingerCore.CommandMethod.ExecuteScalar)]
		public int GetAromatByProductCommandID { get; set; }

		[Configurable]
		[PropertyDefaultValue("id")]
		[PropertyDisplayName("Поле с ID аромата")]
		[PropertyDescription("Когда это доп компонент в таблице - поле с id аромата в ZenlaTo Online")]
		public string PMAromatIDFieldName { get; set; }

		[Configurable]
		[UserProperty(true)]
		[PropertyDisplayName("Скрывать изображение")]
		[PropertyDescription("При загрузке новых данных изображение не загружается, а показывается текст для загрузки")]
		public bool HidePicture { get; set; }
		#endregion

		#region IGingerElement

		public string[] ContextParameterNames { get { return GetParameterNames(); } }

		public event EventHandler OnParametersChanged;


		/// <summary>
		/// Returns only the managers that were resolved, with the fragrance manager before the
		/// product manager when both exist.
		/// </summary>
		private IEntityManager[] getContextEntityListening()
		{
			// если ничего нет
			if (_productEntity == null && _pmAromatEntity == null)
				return new IEntityManager[] {};

			// только товар
			if (_productEntity != null && _pmAromatEntity == null)
				return new IEntityManager[] { _productEntity };

			// только аромат
			if (_productEntity == null && _pmAromatEntity != null)
				return new IEntityManager[] { _pmAromatEntity };

			// аромат и товар
			return new IEntityManager[] { _pmAromatEntity, _productEntity };
		}

		public IEntityManager[] ContextEntityListening { get { return getContextEntityListening(); } }

		public bool ListenContextEnabled
		{
			get
			{
				return _listenContextEnabled;
			}
			set
			{
				_listenContextEnabled = value;
				// Raised on every assignment, even when the value is unchanged.
				OnListenContextEnableChanged?.Invoke(this, new EventArgs());
			}
		}
		public event EventHandler OnListenContextEnableChanged;

		#endregion

		#region IVisualGingerTabElement
		
		public VisualElementLocation LocationInContainer
		{
			get { return VisualElementLocation.Auto; }
		}

		public bool AllowCloseNow()
		{
			return true;
		}
		#endregion IVisualGingerTabElement

		#region IHelper
		public string GetDescription()
		{
			return _config.Description;
		}


		public string GetDisplayName()
		{
			return _config.DisplayName;
		}

		public string GetParametersTitle()
		{
			if (_currentAromatID == 0)
				return @"Аромат не указан";

			return lblAromatName.Text;
		}

		public void RefreshView()
		{
		}

		/// <summary>
		/// Unsubscribes from the browser so row changes no longer reach this control.
		/// </summary>
		public void Release()
		{
			if (_dataBrowser != null)
			{
				_dataBrowser.PositionChangedAwait -= DataBrowser_PositionChanged;
				_dataBrowser = null;
			}

			if (AppManager != null)
				AppManager = null;
		}

		public void Reload()
		{
			int productAromatPMID = 0;
			int aromatPMID = 0;

			// The product path runs only when a product is in the global context and the command
			// is available. The command gets a context keyed by the product's key field, and its
			// result converts to an int, with 0 on failure.
			if (AppManager.GlobalContextEntityExist(_productEntity) && AppManager.CheckCommandAvailable(GetAromatByProductCommandID, false))
				productAromatPMID = ValueUtils.ValueAsInteger(AppManager.ExecuteScalar(GetAromatByProductCommandID, new GingerContext(_productEntity.Config.KeyDataPropertyName, AppManager.GlobalContextValueGet(_productEntity))), 0);

			if (AppManager.GlobalContextEntityExist(_pmAromatEntity))
				aromatPMID = ValueUtils.ValueAsInteger(AppManager.GlobalContextValueGet(_pmAromatEntity), 0);

			// после загрузки - проверяем, есть ли инофрмация о ПРОДУКТЕ - тогда приоритет ей
			int aromatID = 0;

			// The product's fragrance wins whenever it is positive; otherwise the directly
			// selected fragrance is used. Example: the card shows 10, the product gives 10 and
			// the fragrance context gives 7, so aromatID stays 10 and the card does not change.
			if (productAromatPMID > 0)
				aromatID = productAromatPMID;
			else
				aromatID = aromatPMID;
				
			// текущее значение - без изменений
			if (aromatID == _currentAromatID)
				return;
			
			// другое - сохраняем индентификатор
		    _currentAromatID = aromatID;

			LoadAromat(_currentAromatID);
			// Raised only after a changed id has been loaded, so listeners read the new name
			// through GetParametersTitle.
			OnParametersChanged?.Invoke(this, new EventArgs());
		}

		/// <summary>
		/// Returns false for a null manager, for a config that is not a ConfigGingerComponent
		/// (reported as a configuration error), or for a missing service.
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

			// Must come before the service and entity lookups, because Apply fills PMServiceID,
			// EntityInfoAromatPM and EntityProduct from the configuration.
			_config.GetExtendedConfigProperties().Apply(this);

			_service = AppManager.GetService(PMServiceID) as MobilePMService;
			if (_service == null)
				return false;

			_pmAromatEntity = AppManager.GetEntityManager(EntityInfoAromatPM);
			_productEntity = AppManager.GetEntityManager(EntityProduct);

			// Reads per-user values such as HidePicture after the configured ones, so the user's
			// choices take effect.
			AppManager.Settings.ReadUserProperties(_config.ID, this);
			ResetAromat(null);
			_currentAromatID = 0;

			return true;
		}

		public void SetParameterValue(string parameterName, object value)
		{
		}

		#endregion

		#region IVisualGingerDataBrowserHelper
		/// <summary>
		/// Creates the image folder under the home path when it is missing. If creation fails, it
		/// reports the error and returns empty.
		/// </summary>
		private string GetImageFolder()
		{
			const string IMAGE_FOLDER = @"ZenlaTo Images";

			string workDir = System.IO.Path.Combine(AppManager.HomePath, IMAGE_FOLDER);

			// не существует - создать
			if (!System.IO.Directory.Exists(workDir))
			{
				try
				{
					System.IO.Directory.CreateDirectory(workDir);
				}
				catch (Exception ex)
				{
					AppManager.SendMessage(ex, GetDisplayName(), MessageLevel.Error);
					return string.Empty;
				}
			}

			return workDir;
		}

		/// <summary>
		/// Trims the base path to a single trailing separator so that a sibling folder with a
		/// longer name, such as "Images2" next to "Images", fails the prefix test. It throws
		/// ArgumentException when the combined path resolves outside the base, as with "..\x" or a
		/// rooted part. The test ignores case.
		/// </summary>
		private static string CombineInsideFolder(string baseDir, string part)
		{
			string basePath = System.IO.Path.GetFullPath(baseDir).TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;
			string fullPath = System.IO.Path.GetFullPath(System.IO.Path.Combine(basePath, part));

			if (!fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
				throw new ArgumentException(string.Format("Недопустимое имя папки: {0}", part));

			return fullPath;
		}

		/// <summary>
		/// Creates designer\name\sex and then \year under the image folder; the year level is
		/// skipped when blank. Any exception, including one from CombineInsideFolder, is reported
		/// and gives false with an empty folderName.
		/// </summary>
		private bool CreateImagesFolder(PMAromatInfo info, out string folderName)
		{
			string workDir = GetImageFolder();

			if (string.IsNullOrEmpty(workDir))
			{
				folderName = string.Empty;
				return false;
			}

			try
			{
				System.IO.DirectoryInfo dir = System.IO.Directory.CreateDirectory(CombineInsideFolder(workDir, info.designer));
				dir = System.IO.Directory.CreateDirectory(CombineInsideFolder(dir.FullName, info.name));
				dir = System.IO.Directory.CreateDirectory(CombineInsideFolder(dir.FullName, info.sex));

				// если есть год - создать в папке
				if (!string.IsNullOrWhiteSpace(info.year))
					dir = System.IO.Directory.CreateDirectory(CombineInsideFolder(dir.FullName, info.year));

				folderName = dir.FullName;
			}
			catch (Exception ex)
			{
				AppManager.SendMessage(ex, GetDisplayName(), MessageLevel.Error);
				folderName = string.Empty;
				return false;
			}

			return true;
		}

		private void lblJumpFrag_Click(object sender, EventArgs e)
		{
			if (lblJumpFrag.Tag == null)
				return;

			PMAromatInfo info = lblJumpFrag.Tag as PMAromatInfo;
			var imageLinks = new List<string>();
			// The preview lists the small main image first, then the additional images.
			imageLinks.Add(info.linkToimageSmall);
			imageLinks.AddRange(info.addImage);

			var form = new Form
			{
				Icon = Resources.bottle,
				FormBorderStyle = FormBorderStyle.SizableToolWindow,
				MinimizeBox = false,
				MaximizeBox = false,
				Text = info.name,
				Height = 430,
				Width = 820
			};

			var dialog = new PanelDialogResult { Height = 35, Dock = DockStyle.Bottom };
			form.Controls.Add(dialog);

			var imageControl = new FraImagePicturesPreviewControl { Dock = DockStyle.Fill };
			form.Controls.Add(imageControl);
			imageControl.SetImageLinks(imageLinks.ToArray());

			form.StartPosition = FormStartPosition.CenterScreen;

			// Only OK creates the folder and opens it with the shell. Closing the dialog any other
			// way does nothing.
			if (form.ShowDialog() == DialogResult.OK)
			{
				string txtDir;
				if (CreateImagesFolder(info, out txtDir))
				{
					ShellUtils.OpenFile(txtDir);
				}
			}
		}

		/// <summary>
		/// Takes the first data field whose context entity id equals EntityInfoAromatPM and
		/// overwrites PMAromatIDFieldName with that field's name.
		/// </summary>
		private bool DetectAromatIDField()
		{
			foreach (var f in _dataBrowser.Collection.DataFields)
				if (f.GetContextEntityID().Equals(EntityInfoAromatPM))
				{
					PMAromatIDFieldName = f.FieldName;
					return true;
				}

			return false;
		}

		/// <summary>
		/// A blank field name, or a name missing from the table, triggers auto-detection. If
		/// detection fails, a configuration error is reported and false is returned before the
		/// position handler is attached.
		/// </summary>
		public bool SetDataBrowser(IVisualGingerDataBrowser browser)
		{
			_dataBrowser = browser;

			if (_dataBrowser == null)
				return false;

			if (string.IsNullOrWhiteSpace(PMAromatIDFieldName) && !DetectAromatIDField())
			{
				AppManager.SendConfigurationError(@"Не указано поле с id аромата в таблице", this);
				return false;
			}

			if (!_dataBrowser.Collection.DataFields.Contains(PMAromatIDFieldName) && !DetectAromatIDField())
			{
				AppManager.SendConfigurationError(string.Format("Поле {0} не существует в таблице", PMAromatIDFieldName), this);
				return false;
			}

			// Set through the field, so OnListenContextEnableChanged is not raised, and the card
			// follows the browser rows instead of the global context.
			_listenContextEnabled = false;

			_dataBrowser.PositionChangedAwait += DataBrowser_PositionChanged;

			return true;
		}

		private void DataBrowser_PositionChanged(object sender, IntegerEventArgs e)
		{
			BrowserPositionChanged(e.Value);
		}

		/// <summary>
		/// A negative row index means there is no current row, and the card is cleared. Otherwise
		/// the id is read from the configured field, with 0 when the value does not convert.
		/// </summary>
		public void BrowserPositionChanged(int rowIndex)
		{
			if (rowIndex < 0)
			{
				ResetAromat(null);
				return;
			}

			_currentAromatID = ValueUtils.ValueAsInteger(_dataBrowser.Collection.GetValue(PMAromatIDFieldName, rowIndex), 0);
			LoadAromat(_currentAromatID);
		}

		public void SetFocusToFirst()
		{
		}

		#endregion
		
		private void btnViewPicture_Click(object sender, EventArgs e)
		{

		}

		private void lblImageLoad_Click(object sender, EventArgs e)
		{
			// The Tag was set by ResetAromat. The label hides itself after starting the load, so
			// the picture box underneath becomes visible.
			PMAromatInfo info = (sender as Control).Tag as PMAromatInfo;
			LoadPictire(info);
			(sender as Control).Visible = false;
		}

		/// <summary>
		/// Saves the edited user properties under this component's config id. A changed HidePicture
		/// applies the next time a card is filled.
		/// </summary>
		private void btnSettingsEdit_Click(object sender, EventArgs e)
		{
			AppManager.EditUserProperties(this);
			AppManager.Settings.SaveUserProperties(ConfigID, this);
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
		/// The info labels take their icons from imageList1 by index: 0 for name, 3 for sex, 1 for
		/// year and 2 for country. lblImageLoad is added before pictureBox1, so it sits above the
		/// picture in z-order.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new Container();
			ComponentResourceManager resources = new ComponentResourceManager(typeof(PMAromatHelperComponent));
			this.lblAromatName = new Label();
			this.imageList1 = new ImageList(this.components);
			this.lblSex = new Label();
			this.lblYear = new Label();
			this.lblCountry = new Label();
			this.pictureBox1 = new PictureBox();
			this.lblJumpFrag = new Label();
			this.lblImageLoad = new Label();
			this.btnSettingsEdit = new Button();
			this.textBoxPyramid = new TextBox();
			((ISupportInitialize)(this.pictureBox1)).BeginInit();
			this.SuspendLayout();
			// 
			// lblAromatName
			// 
			this.lblAromatName.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.lblAromatName.AutoEllipsis = true;
			this.lblAromatName.BorderStyle = BorderStyle.Fixed3D;
			this.lblAromatName.ImageAlign = ContentAlignment.MiddleLeft;
			this.lblAromatName.ImageIndex = 0;
			this.lblAromatName.ImageList = this.imageList1;
			this.lblAromatName.Location = new Point(23, 12);
			this.lblAromatName.Margin = new Padding(4, 0, 4, 0);
			this.lblAromatName.Name = "lblAromatName";
			this.lblAromatName.Size = new Size(408, 28);
			this.lblAromatName.TabIndex = 0;
			this.lblAromatName.Text = "label1";
			this.lblAromatName.TextAlign = ContentAlignment.MiddleCenter;
			// 
			// imageList1
			// 
			this.imageList1.ImageStream = (ImageListStreamer)resources.GetObject("imageList1.ImageStream");
			this.imageList1.TransparentColor = Color.Transparent;
			this.imageList1.Images.SetKeyName(0, "bottle.png");
			this.imageList1.Images.SetKeyName(1, "calendar.png");
			this.imageList1.Images.SetKeyName(2, "earth.png");
			this.imageList1.Images.SetKeyName(3, "user_red.png");
			// 
			// lblSex
			// 
			this.lblSex.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.lblSex.AutoEllipsis = true;
			this.lblSex.BorderStyle = BorderStyle.Fixed3D;
			this.lblSex.ImageAlign = ContentAlignment.MiddleLeft;
			this.lblSex.ImageIndex = 3;
			this.lblSex.ImageList = this.imageList1;
			this.lblSex.Location = new Point(23, 41);
			this.lblSex.Margin = new Padding(4, 0, 4, 0);
			this.lblSex.Name = "lblSex";
			this.lblSex.Size = new Size(408, 28);
			this.lblSex.TabIndex = 1;
			this.lblSex.Text = "label2";
			this.lblSex.TextAlign = ContentAlignment.MiddleCenter;
			// 
			// lblYear
			// 
			this.lblYear.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.lblYear.AutoEllipsis = true;
			this.lblYear.BorderStyle = BorderStyle.Fixed3D;
			this.lblYear.ImageAlign = ContentAlignment.MiddleLeft;
			this.lblYear.ImageIndex = 1;
			this.lblYear.ImageList = this.imageList1;
			this.lblYear.Location = new Point(23, 69);
			this.lblYear.Margin = new Padding(4, 0, 4, 0);
			this.lblYear.Name = "lblYear";
			this.lblYear.Size = new Size(408, 28);
			this.lblYear.TabIndex = 2;
			this.lblYear.Text = "label3";
			this.lblYear.TextAlign = ContentAlignment.MiddleCenter;
			// 
			// lblCountry
			// 
			this.lblCountry.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.lblCountry.AutoEllipsis = true;
			this.lblCountry.BorderStyle = BorderStyle.Fixed3D;
			this.lblCountry.ImageAlign = ContentAlignment.MiddleLeft;
			this.lblCountry.ImageIndex = 2;
			this.lblCountry.ImageList = this.imageList1;
			this.lblCountry.Location = new Point(23, 97);
			this.lblCountry.Margin = new Padding(4, 0, 4, 0);
			this.lblCountry.Name = "lblCountry";
			this.lblCountry.Size = new Size(408, 28);
			this.lblCountry.TabIndex = 4;
			this.lblCountry.Text = "label5";
			this.lblCountry.TextAlign = ContentAlignment.MiddleCenter;
			// 
			// pictureBox1
			// 
			this.pictureBox1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.pictureBox1.BackColor = Color.White;
			this.pictureBox1.BorderStyle = BorderStyle.Fixed3D;
			this.pictureBox1.Location = new Point(24, 214);
			this.pictureBox1.Margin = new Padding(4, 4, 4, 4);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new Size(404, 186);
			this.pictureBox1.SizeMode = PictureBoxSizeMode.Zoom;
			this.pictureBox1.TabIndex = 5;
			this.pictureBox1.TabStop = false;
			// 
			// lblJumpFrag
			// 
			this.lblJumpFrag.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.lblJumpFrag.AutoEllipsis = true;
			this.lblJumpFrag.Cursor = Cursors.Hand;
			this.lblJumpFrag.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Underline, GraphicsUnit.Point, ((byte)(204)));
			this.lblJumpFrag.ForeColor = SystemColors.HotTrack;
			this.lblJumpFrag.Location = new Point(19, 412);
			this.lblJumpFrag.Margin = new Padding(4, 0, 4, 0);
			this.lblJumpFrag.Name = "lblJumpFrag";
			this.lblJumpFrag.Size = new Size(376, 16);
			this.lblJumpFrag.TabIndex = 6;
			this.lblJumpFrag.Text = "Подробнее";
			this.lblJumpFrag.Click += new EventHandler(this.lblJumpFrag_Click);
			// 
			// lblImageLoad
			// 
			this.lblImageLoad.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.lblImageLoad.Location = new Point(20, 214);
			this.lblImageLoad.Margin = new Padding(4, 0, 4, 0);
			this.lblImageLoad.Name = "lblImageLoad";
			this.lblImageLoad.Size = new Size(409, 187);
			this.lblImageLoad.TabIndex = 7;
			this.lblImageLoad.Text = "Просмотр";
			this.lblImageLoad.TextAlign = ContentAlignment.MiddleCenter;
			this.lblImageLoad.Click += new EventHandler(this.lblImageLoad_Click);
			// 
			// btnSettingsEdit
			// 
			this.btnSettingsEdit.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.btnSettingsEdit.FlatStyle = FlatStyle.Popup;
			this.btnSettingsEdit.Image = Resources.gear;
			this.btnSettingsEdit.Location = new Point(403, 409);
			this.btnSettingsEdit.Margin = new Padding(4, 4, 4, 4);
			this.btnSettingsEdit.Name = "btnSettingsEdit";
			this.btnSettingsEdit.Size = new Size(27, 25);
			this.btnSettingsEdit.TabIndex = 8;
			this.btnSettingsEdit.UseVisualStyleBackColor = true;
			this.btnSettingsEdit.Click += new EventHandler(this.btnSettingsEdit_Click);
			// 
			// textBoxPyramid
			// 
			this.textBoxPyramid.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.textBoxPyramid.Location = new Point(23, 129);
			this.textBoxPyramid.Margin = new Padding(4, 4, 4, 4);
			this.textBoxPyramid.Multiline = true;
			this.textBoxPyramid.Name = "textBoxPyramid";
			this.textBoxPyramid.ReadOnly = true;
			this.textBoxPyramid.ScrollBars = ScrollBars.Vertical;
			this.textBoxPyramid.Size = new Size(407, 77);
			this.textBoxPyramid.TabIndex = 9;
			// 
			// PMAromatHelperComponent
			// 
			this.AutoScaleDimensions = new SizeF(8F, 16F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(this.textBoxPyramid);
			this.Controls.Add(this.btnSettingsEdit);
			this.Controls.Add(this.lblImageLoad);
			this.Controls.Add(this.lblJumpFrag);
			this.Controls.Add(this.pictureBox1);
			this.Controls.Add(this.lblCountry);
			this.Controls.Add(this.lblYear);
			this.Controls.Add(this.lblSex);
			this.Controls.Add(this.lblAromatName);
			this.Margin = new Padding(4, 4, 4, 4);
			this.Name = "PMAromatHelperComponent";
			this.Size = new Size(452, 436);
			((ISupportInitialize)(this.pictureBox1)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
