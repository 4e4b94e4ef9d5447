/*
 * Tests how configuration is loaded, serialized and applied. Load feeds XML through
 * ConfigurationLoaderFileProject into a fresh GingerAppManager. The tests then query its
 * ConfigurationManager for menu items, commands, components, data fields and references, or create
 * components and data fields from it. Further tests cover the component property set's XML round
 * trip, the key-value string format, applying [Configurable] properties, and exporting and
 * reloading a configuration. Merging a parent configuration and creating new items are tested as
 * well.
 */
using System.Data;
using System.IO;
using System.Text;
using GingerCore;
using GingerCore.Config;
using Xunit;

namespace GingerCore.Tests
{
    public class ConfigTests
    {
        // Configuration DataSet as the developer exports it: tables named after the config classes, enums as Int32,
        // component settings as a serialized ConfigComponentPropertiesSet.
        const string ConfigXml = @"<Configuration>
  <ConfigurationProperties><PropertyName>ConfigurationName</PropertyName><PropertyValue>Тест</PropertyValue></ConfigurationProperties>
  <ConfigCommand><ID>10</ID><DisplayName>Выборка</DisplayName><DataConnectorID>1</DataConnectorID><Method>0</Method><Syntax>0</Syntax><CommandText>select * from t</CommandText></ConfigCommand>
  <ConfigCommand><ID>11</ID><DisplayName>Запись</DisplayName><DataConnectorID>1</DataConnectorID><Method>8</Method><Syntax>0</Syntax><CommandText>t</CommandText></ConfigCommand>
  <ConfigGingerComponent><ID>20</ID><DisplayName>Переброска</DisplayName><ComponentTypeName>GingerCore.DataPostG4Component, GingerCore</ComponentTypeName>
    <ComponentProperties>&lt;Properties&gt;&lt;GetDataCommandID&gt;10&lt;/GetDataCommandID&gt;&lt;BuilkPostCommandID&gt;11&lt;/BuilkPostCommandID&gt;&lt;SingleMode&gt;true&lt;/SingleMode&gt;&lt;/Properties&gt;</ComponentProperties></ConfigGingerComponent>
  <ConfigMenuItem><ID>100</ID><DisplayName>Сервис</DisplayName><OwnerCategory>0</OwnerCategory><Action>0</Action><DisplayOrder>2</DisplayOrder></ConfigMenuItem>
  <ConfigMenuItem><ID>101</ID><DisplayName>Файл</DisplayName><OwnerCategory>0</OwnerCategory><Action>0</Action><DisplayOrder>1</DisplayOrder></ConfigMenuItem>
  <ConfigMenuItem><ID>102</ID><DisplayName>Перебросить</DisplayName><ParentMenuItemID>100</ParentMenuItemID><OwnerCategory>0</OwnerCategory><Action>2</Action><ComponentID>20</ComponentID><MethodName>Execute</MethodName><DisplayOrder>1</DisplayOrder></ConfigMenuItem>
  <ConfigImageResource><ID>500</ID><DisplayName>Новый</DisplayName></ConfigImageResource>
  <ConfigImageResource><ID>501</ID><DisplayName>Закрыт</DisplayName></ConfigImageResource>
  <ConfigDataField><ID>30</ID><DisplayName>Статус</DisplayName><ColumnName>Status</ColumnName><DataFieldTypeName>GingerCore.DataFieldRowImageDict, GingerCore</DataFieldTypeName>
    <DataFieldProperties>&lt;Properties&gt;&lt;ImageDictionary&gt;1=500;2=501&lt;/ImageDictionary&gt;&lt;NotFoundImage&gt;7&lt;/NotFoundImage&gt;&lt;/Properties&gt;</DataFieldProperties></ConfigDataField>
</Configuration>";

        // A parent configuration holding a list controller and the structure checks of a table.
        const string ParentXml = @"<Configuration>
  <ConfigDataListController><ID>40</ID><DisplayName>Список</DisplayName></ConfigDataListController>
  <ConfigTableCheck><ID>41</ID><DisplayName>Goods</DisplayName><DataConnectorID>1</DataConnectorID><TableName>Goods</TableName></ConfigTableCheck>
  <ConfigColumnCheck><ID>42</ID><DisplayName>Price</DisplayName><ConfigTableCheckID>41</ConfigTableCheckID><ColumnName>Price</ColumnName></ConfigColumnCheck>
</Configuration>";

        /// <summary>
        /// Builds an app manager from XML text and fails the test if loading its UTF-8 bytes does
        /// not succeed.
        /// </summary>
        static GingerAppManager Load(string xml)
        {
            GingerAppManager app = new GingerAppManager();
            ConfigurationLoaderFileProject loader = new ConfigurationLoaderFileProject();
            loader.SetAppManager(app, new ConfigSourceItem());
            Assert.True(loader.Load(Encoding.UTF8.GetBytes(xml)));
            return app;
        }

        [Fact]
        public void FileProject_GivesBackMenuItemsCommandsAndComponents()
        {
            GingerAppManager app = Load(ConfigXml);
            ConfigurationManager cm = app.ConfigManager;

            Assert.Equal("Тест", cm.ConfigurationName);
            ConfigCommand post = cm.Commands.Find(11);
            // Method 8 in the XML is expected to come back as builkPost.
            Assert.Equal(CommandMethod.builkPost, post.Method);
            Assert.Equal("t", post.CommandText);

            // Top-level items are expected in DisplayOrder, so Файл (1) precedes Сервис (2)
            // although the XML lists them the other way round.
            ConfigMenuItem[] top = cm.GetMenuItems(GingerObjectCategory.application, 0);
            Assert.Equal(new[] { "Файл", "Сервис" }, System.Array.ConvertAll(top, m => m.DisplayName));
            ConfigMenuItem child = Assert.Single(cm.GetChildMenuItems(top[1]));
            Assert.Equal(MenuActionType.executeComponentMethod, child.Action);
            // Item 102 names 100 as its parent, and its execute type is expected to resolve
            // through component 20 to DataPostG4Component.
            Assert.Equal(typeof(DataPostG4Component), child.GetObjectExecuteType());

            ConfigGingerComponent comp = cm.Components.Find(20);
            Assert.Equal(typeof(DataPostG4Component), comp.GetComponentType());
            // Extended property values come back as the raw text stored in ComponentProperties.
            Assert.Equal("11", comp.GetExtendedConfigPropertyValue("BuilkPostCommandID"));
        }

        [Fact]
        public void FactoryComponent_GetsConfiguredProperties()
        {
            GingerAppManager app = Load(ConfigXml);

            // CreateComponent must apply the stored properties; AfterPostCommandID is absent from
            // them and stays 0, and ConfigID takes the configuration item's ID.
            DataPostG4Component comp = Assert.IsType<DataPostG4Component>(app.CreateComponent(20));
            Assert.Equal(10, comp.GetDataCommandID);
            Assert.Equal(11, comp.BuilkPostCommandID);
            Assert.Equal(0, comp.AfterPostCommandID);
            Assert.True(comp.SingleMode);
            Assert.Equal(20, comp.ConfigID);
        }

        /// <summary>
        /// Minimal component for the menu test: it needs no instance properties and reports its
        /// greeting as an info message.
        /// </summary>
        public class Greeter : GingerComponentBase
        {
            protected override bool InitInstanceProperties() => true;
            public void Greet(string name) => AppManager.SendMessage("Привет, " + name, "Greeter", MessageLevel.info);
        }

        // A component method run from a menu with a given context (a browser's current row) takes its [..] parameters from that context.
        [Fact]
        public void MenuComponentMethod_TakesParametersFromTheGivenContext()
        {
            GingerAppManager app = Load(ConfigXml);
            // Added at runtime with ConfigManager set, so the menu call can find component 21.
            app.ConfigManager.Components.Add(new ConfigGingerComponent { ID = 21, DisplayName = "Greeter", ComponentTypeName = typeof(Greeter).AssemblyQualifiedName, ConfigManager = app.ConfigManager });

            app.ConfigMenuExec(new ConfigMenuItem { Action = MenuActionType.executeComponentMethod, ComponentID = 21, MethodName = "Greet", ParamValues = "[Name]" }, new GingerContext("Name", "Анна"));

            Assert.Contains("Привет, Анна", app.GetLogString());
        }

        [Fact]
        public void DataFieldFromConfig_GetsImageDictionary()
        {
            GingerAppManager app = Load(ConfigXml);

            // ImageDictionary "1=500;2=501" maps row values to resource IDs: 2 gives 501, 3 has no
            // entry and falls back to NotFoundImage 7, and 1 returns the very item held for
            // resource 500.
            DataFieldRowImageDict df = Assert.IsType<DataFieldRowImageDict>(app.CreateDataField(app.ConfigManager.DataFields.Find(30)));
            Assert.Equal(501, df.GetConfigImageResourceID(2));
            Assert.Equal(7, df.GetConfigImageResourceID(3));
            Assert.Same(app.ConfigManager.ImageResources.Find(500), df.GetImageResourceConfigItem(1));
        }

        [Fact]
        public void PropertiesSet_SerializeRoundTrip()
        {
            ConfigGingerComponent cfg = new ConfigGingerComponent { ComponentTypeName = typeof(DataPostG4Component).AssemblyQualifiedName };
            ConfigComponentPropertiesSet set = cfg.GetExtendedConfigProperties();
            // A fresh component configuration has no ComponentProperties, so the set serializes to
            // an empty string.
            Assert.Equal(string.Empty, set.SerializeString);

            ConfigComponentProperty command = null;
            for (int i = 0; i < set.Count; i++)
            {
                if (set[i].PropertyName == "GetDataCommandID") command = set[i];
            }
            // GetDataCommandID is expected to be typed as a link to ConfigCommand.
            Assert.Equal(typeof(ConfigCommand), command.ConfigType);
            Assert.True(command.IsLink());
            // The '&' and '<' in the value check that serialization escapes them.
            command.PropertyValue = "5 & <6>";

            // An element the component does not declare is spliced into the text; it must survive
            // as a value and in the re-serialized string, while the never-set SingleMode reads as
            // null.
            cfg.ComponentProperties = set.SerializeString.Replace("</Properties>", "<Gone>x</Gone></Properties>");
            ConfigComponentPropertiesSet back = cfg.GetExtendedConfigProperties();
            Assert.Equal("5 & <6>", back.GetValue("GetDataCommandID"));
            Assert.Null(back.GetValue("SingleMode"));
            Assert.Equal("x", back.GetValue("Gone"));
            Assert.Contains("<Gone>x</Gone>", back.SerializeString);
        }

        // Values with semicolons come back whole; a string written before ';' was doubled reads as before.
        [Fact]
        public void KeyValueStrings_KeepSemicolonsInValues()
        {
            ConfigKeyValueStringCollection kv = new ConfigKeyValueStringCollection();
            kv["Files"] = "a.csv;b.csv";
            kv["Sep"] = ";";
            ConfigKeyValueStringCollection back = new ConfigKeyValueStringCollection { SerializeString = kv.SerializeString };
            // Keys are expected back in insertion order.
            Assert.Equal(new[] { "Files", "Sep" }, back.Keys);
            Assert.Equal("a.csv;b.csv", back["Files"]);
            Assert.Equal(";", back["Sep"]);
            back.SerializeString = "Path=C:\\data\\;Mode=1";
            // The backslash before ';' stays part of the value, and the next pair still parses.
            Assert.Equal("C:\\data\\", back["Path"]);
            Assert.Equal("1", back["Mode"]);
        }

        /// <summary>
        /// Minimal IGingerItem whose values are all null, enough for the entity manager test.
        /// </summary>
        public class Brand : IGingerItem
        {
            public long ItemID { get; set; }
            public string ItemName => "Бренд";
            public object GetValue(string propertyName) => null;
            public object GetValue(DataField df) => null;
        }

        // An entity over commands without a row-select command leaves an item that is reset as it was.
        [Fact]
        public void CommandEntityWithoutRowCommand_ResetLeavesTheItem()
        {
            CommandEntityManager<Brand> brands = new CommandEntityManager<Brand>();
            // SetAppManager must succeed with entity info that is not part of the loaded
            // configuration.
            Assert.True(brands.SetAppManager(Load(ConfigXml), new ConfigEntityInfo { ID = 60, DisplayName = "Бренды" }));
            Brand brand = new Brand { ItemID = 5 };
            brands.Reset(brand);
            Assert.False(brands.Exist(brand));
        }

        public enum Shade { light, dark }

        /// <summary>
        /// Only properties marked [Configurable] may be set by Apply; Hidden is private and read
        /// through HiddenValue, so the test also shows that private setters are reached.
        /// </summary>
        public class Target
        {
            [Configurable] public Shade Shade { get; set; }
            [Configurable] public string Caption { get; set; } = "default";
            [Configurable] public decimal Rate { get; set; }
            public int NotConfigurable { get; set; }
            [Configurable] private int Hidden { get; set; }
            public int HiddenValue => Hidden;
        }

        [Fact]
        public void Apply_SetsConfigurablePropertiesOnly()
        {
            ConfigComponentPropertiesSet set = new ConfigComponentPropertiesSet
            {
                SerializeString = "<Properties><Shade>dark</Shade><Caption></Caption><Rate>2.5</Rate><NotConfigurable>7</NotConfigurable><Hidden>3</Hidden></Properties>"
            };
            Target t = new Target();
            set.Apply(t);

            Assert.Equal(Shade.dark, t.Shade);
            // An empty element leaves the initializer's value in place.
            Assert.Equal("default", t.Caption);
            Assert.Equal(decimal.Parse("2.5"), t.Rate);
            Assert.Equal(0, t.NotConfigurable);
            Assert.Equal(3, t.HiddenValue);
        }

        [Fact]
        public void ReferalItems_IncludeLinksInComponentProperties()
        {
            ConfigurationManager cm = Load(ConfigXml).ConfigManager;

            // Command 10 is named by component 20's GetDataCommandID, so the component counts as a
            // referrer; menu item 102 points at the component, not the command, and must not be
            // listed.
            ConfigItem[] refs = cm.GetReferalConfigItems(cm.Commands.Find(10));
            Assert.Contains(cm.Components.Find(20), refs);
            Assert.DoesNotContain(cm.MenuItems.Find(102), refs);
        }

        [Fact]
        public void ExportedConfiguration_LoadsBackTheSameItems()
        {
            ConfigurationManager cm = Load(ConfigXml).ConfigManager;
            StringWriter sw = new StringWriter();
            // Written without schema and loaded again as plain XML, so enums, parent links and
            // property strings must survive the text form.
            cm.ExportConfigDataSet().WriteXml(sw, XmlWriteMode.IgnoreSchema);

            ConfigurationManager back = Load(sw.ToString()).ConfigManager;
            Assert.Equal("Перебросить", back.MenuItems.Find(102).DisplayName);
            Assert.Equal(100, back.MenuItems.Find(102).ParentMenuItemID);
            Assert.Equal(cm.Components.Find(20).ComponentProperties, back.Components.Find(20).ComponentProperties);
            Assert.Equal(CommandMethod.builkPost, back.Commands.Find(11).Method);
        }

        // A parent configuration (the ParentConfigurationSourceItemSettings the start reads) adds the items the configuration lacks.
        [Fact]
        public void ParentConfiguration_AddsItsListControllersAndStructureChecks()
        {
            ConfigurationManager parent = Load(ParentXml).ConfigManager;
            ConfigurationManager cm = Load(ConfigXml).ConfigManager;
            // The configuration's own command 10 must remain alongside the parent's list
            // controller 40 and checks 41 and 42.
            cm.ReadParentConfigDataSet(parent.ExportConfigDataSet());

            Assert.Equal("Выборка", cm.Commands.Find(10).DisplayName);
            Assert.Equal("Список", cm.DataListControllers.Find(40).DisplayName);
            Assert.Equal("Goods", cm.TableCheckers.Find(41).TableName);
            Assert.Equal("Price", cm.ColumnCheckers.Find(42).ColumnName);
        }

        [Fact]
        public void NewItem_NeedsDisplayNameAndGoesToDeveloperTable()
        {
            GingerAppManager app = Load(ConfigXml);

            // Without a DisplayName no item is created and null comes back.
            Assert.Null(app.CreateNewConfigItem(typeof(ConfigCommand), new GingerContext("CommandText", "x")));
            ConfigItem item = app.CreateNewConfigItem(typeof(ConfigCommand), new GingerContext("DisplayName", "Новая"));
            Assert.Same(item, app.ConfigManager.Commands.Find(item.ID));
            // The new command must also get a row, found by its ID, in the developer DataSet's
            // ConfigCommand table.
            DataRow row = ConfigurationDeveloper.FindConfigTable(app.ConfigDeveloper.ConfigDataSet, typeof(ConfigCommand)).Rows.Find(item.ID);
            Assert.Equal("Новая", row["DisplayName"]);

            item.Description = "описание";
            // Save is what copies the changed Description into that row.
            item.Save();
            Assert.Equal("описание", row["Description"]);
        }
    }
}
