/*
 * Shows perfume brands as a tree in a left-docked, closeable helper panel, with an icon for each
 * item chosen from its gender value. SetAppManager must succeed first. It stores the config and
 * applies its extended properties so ParfumServiceID is set. It then resolves the ParfumService,
 * fills _imageDict from the service's genders and hands a collection built from the brands to
 * setCollection. getImage reads each leaf item's "sex" value and looks up its gender id in that
 * dictionary, while parent items get a folder icon. Caption, description and display name come
 * from the stored config and fall back to empty when it is missing.
 */
using System.Drawing;
using GingerCore;
using GingerCore.Config;
using GingerWinForms;
using RaltaTec;
using RaltaTec.Models;

namespace PMLibWinForms
{
    public class PMAromatsBrowserHelperTreeComponent : BrowserHelperTreeComponent, IVisualGingerDataBrowserHelper
    {
        ConfigGingerComponent _config;
        ParfumService _parfumService;
        GingerCore.IVisualGingerDataBrowser _browser;
        

        [Configurable(typeof(ConfigService))]
        [SelectType(typeof(ParfumService))]
        public int ParfumServiceID
        { get; set; }

        /// <summary>
        /// Uses _parfumService, so it relies on SetAppManager having run. A gender name not found
        /// in GendersPM gives key 0, and any key without a stored icon returns null.
        /// </summary>
        protected override Image getImage(IGingerItem item)
        {
            if (item is IGingerItemParent)
            {
                return GingerWinForms.Properties.Resources.folders_16;
            }

            long sexID = _parfumService.GendersPM.Find(ValueUtils.ValueToString(item.GetValue(ImageKeyDataPropertyName)))?.id ?? 0;
            if (this._imageDict.ContainsKey(sexID))
            {
                return this._imageDict[sexID];
            }

            return null;
        }

        public VisualElementLocation LocationInContainer
        {
            get { return VisualElementLocation.Left; }
        }

        public bool Closeable
        {
            get { return true; }
        }

        public string Caption
        {
            get { return _config?.DisplayName ?? string.Empty; }
        }

        public int ConfigID
        {
            get { return _config?.ID ?? 0; }
        }

        public void BrowserPositionChanged(int rowIndex)
        {

        }

        public string GetDescription()
        {
            return _config?.Description ?? string.Empty;
        }

        public string GetDisplayName()
        {
            return _config?.DisplayName ?? string.Empty;
        }

        public void Release()
        {

        }

        public bool SetAppManager(GingerAppManager value, ConfigItem config)
        {
            this.AppManager = value;
            if (this.AppManager == null)
            {
                return false;
            }

            _config = config as ConfigGingerComponent;
            if (_config == null)
            {
                AppManager.SendConfigurationError(this, config);
                return false;
            }

            GingerCore.Config.ConfigComponentPropertiesSet cfgs = _config.GetExtendedConfigProperties();
            cfgs.Apply(this);


            // ParfumServiceID only holds its configured value after cfgs.Apply above, so this
            // lookup must come after it.
            _parfumService = AppManager.GetService(this.ParfumServiceID) as ParfumService;
            if (_parfumService == null)
            {
                AppManager.SendConfigurationError(this, config);
                return false;
            }
            // Names the item property that getImage reads when choosing an icon.
            ImageKeyDataPropertyName = "sex";
            // Cleared so a repeated SetAppManager call starts from an empty icon map.
            _imageDict.Clear();
            // Only the exact names "female", "male" and "unisex" get an icon; other genders get
            // none, and getImage returns null for them.
            foreach (var sexParfum in _parfumService.GendersPM)
            {
                if (sexParfum.SexNamePM == "female") 
                    _imageDict.Add(sexParfum.id, GingerWinForms.Properties.Resources.female_16);
                else if (sexParfum.SexNamePM == "male") 
                    _imageDict.Add(sexParfum.id, GingerWinForms.Properties.Resources.male_16);
                else if (sexParfum.SexNamePM == "unisex") 
                    _imageDict.Add(sexParfum.id, GingerWinForms.Properties.Resources.unisex_16);
            }
   
            // The brands become the root items of the tree passed to setCollection.
            ParentItemCollection<BrandPM> lst = new ParentItemCollection<BrandPM>(_parfumService.BrandsPM);
            lst.ResetOutput(string.Empty);
         
            this.setCollection(lst);
            
            return true;
        }

        /// <summary>
        /// Only stores the browser; the result is false just when it is null.
        /// </summary>
        public bool SetDataBrowser(IVisualGingerDataBrowser browser)
        {
            _browser = browser;
            if (_browser == null)
            {
                return false;
            }

            return true;
        }
    }
}
