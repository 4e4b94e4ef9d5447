/*
 * Builds a full offer-service configuration around one supplier address, shows it in a main form
 * and exercises the mail account browser and the mail detector against the mail box the MailBox
 * helper uses. Start returns offer service 1 after the connector check, entity managers and
 * services have loaded, in that order. Answering responds to the modal windows an action opens,
 * one queued answer per window. Each test makes a fresh supplier address, puts its own message
 * into the mailbox and checks the resulting offer document, grid rows and stored file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using GingerCore;
using GingerCore.Config;
using GingerCore.Mail;
using GingerCore.Tests;
using GingerWinForms;
using GingerWinForms.Mail;
using OfficeOpenXml;
using RaltaTec;
using Xunit;
using static PMLibWinForms.Tests.OfferScreensTests;

namespace PMLibWinForms.Tests
{
    // The mail screens of the offer service against the local IMAP server (tests/mail-servers.sh): supplier #5 of the partner
    // service #14 sends a price list; the mail account browser and the mail detector are opened from the menu.
    public class MailScreensTests
    {
        /// <summary>
        /// The Replace inserts an escaped PartnerServiceID 14 element just before the escaped
        /// MailProducerType element inside MailBox.Service; if that text is absent, nothing is
        /// inserted. The partners table holds supplier 5 with the given address.
        /// </summary>
        static string Config(string supplier)
        {
            return "<Configuration>" + MailBox.Database
                + MailBox.Service.Replace("&lt;MailProducerType&gt;", "&lt;PartnerServiceID&gt;14&lt;/PartnerServiceID&gt;&lt;MailProducerType&gt;")
                + "<ConfigTableCheck><ID>11</ID><DataConnectorID>1</DataConnectorID><TableName>Partners</TableName><CreateScript>CREATE TABLE Partners (PartnerID INTEGER PRIMARY KEY, Name TEXT, email TEXT); "
                + "INSERT INTO Partners VALUES (5, 'Поставщик', '" + supplier + "')</CreateScript></ConfigTableCheck>"
                + "<ConfigCommand><ID>12</ID><DisplayName>Поставщики</DisplayName><DataConnectorID>1</DataConnectorID><Method>0</Method><Syntax>0</Syntax><CommandText>SELECT PartnerID, Name, email FROM Partners</CommandText></ConfigCommand>"
                + "<ConfigDataTableController><ID>13</ID><DisplayName>Поставщики</DisplayName><AssemblyName>GingerCore</AssemblyName><ControllerTypeName>GingerCore.Data.TableControllerCommands</ControllerTypeName>"
                + "<DataConnectorID>1</DataConnectorID><PrimaryKey>PartnerID</PrimaryKey><CommandSelectID>12</CommandSelectID></ConfigDataTableController>"
                + "<ConfigEntityInfo><ID>10</ID><DisplayName>Поставщики</DisplayName><EntityManagerTypeName>GingerCore.GingerEntityManager, GingerCore</EntityManagerTypeName><DataControllerID>13</DataControllerID>"
                + "<KeyDataPropertyName>PartnerID</KeyDataPropertyName><DisplayDataPropertyName>Name</DisplayDataPropertyName></ConfigEntityInfo>"
                + "<ConfigService><ID>14</ID><DisplayName>Контрагенты</DisplayName><ServiceTypeName>GingerCore.PartnerService, GingerCore</ServiceTypeName><ServiceProperties>"
                + Props("TableControllerID", "13", "EntityID", "10", "FieldNamePartnerID", "PartnerID", "FieldNamePartnerName", "Name", "FieldNameEmail", "email")
                + "</ServiceProperties></ConfigService>"
                + "<ConfigService><ID>1</ID><DisplayName>Прайс-листы</DisplayName><ServiceTypeName>RaltaTec.OfferService, RaltaTec</ServiceTypeName><ServiceProperties>"
                + Props("VisualManagerTypeName", "PMLibWinForms.OffersVisualComponentManager, PMLibWinForms", "PriceListDataPath", "Prices", "DocumentTypeID", "2", "MailServiceID", "903", "PartnerEntityID", "10")
                + "</ServiceProperties></ConfigService>"
                + "<ConfigDocument><ID>2</ID><DisplayName>Прайс-лист</DisplayName><ControllerTypeName>RaltaTec.OfferDocument, RaltaTec</ControllerTypeName></ConfigDocument>"
                + "<ConfigGingerComponent><ID>40</ID><DisplayName>Почта</DisplayName><ComponentTypeName>PMLibWinForms.AccountBrowserForOffersDownloadComponent, PMLibWinForms</ComponentTypeName><ComponentProperties>"
                + Props("OfferServiceID", "1", "MailServiceID", "903") + "</ComponentProperties></ConfigGingerComponent>"
                + "<ConfigMenuItem><ID>41</ID><DisplayName>Почта</DisplayName><OwnerCategory>0</OwnerCategory><Action>3</Action><ComponentID>40</ComponentID></ConfigMenuItem>"
                + "<ConfigGingerComponent><ID>42</ID><DisplayName>Прайсы из почты</DisplayName><ComponentTypeName>PMLibWinForms.OfferMailDetectControlComponent, PMLibWinForms</ComponentTypeName><ComponentProperties>"
                + Props("OfferServiceConfigID", "1") + "</ComponentProperties></ConfigGingerComponent>"
                + "<ConfigMenuItem><ID>43</ID><DisplayName>Прайсы из почты</DisplayName><OwnerCategory>0</OwnerCategory><Action>3</Action><ComponentID>42</ComponentID></ConfigMenuItem>"
                + "</Configuration>";
        }

        /// <summary>
        /// Home is a fresh temp folder, returned for files the test writes. The form is shown
        /// before the connector check, and services load last, after the entity managers;
        /// PartnerEntityID 10 names the entity configured above.
        /// </summary>
        internal static OfferService Start(string supplier, out GingerMainForm form, out string home)
        {
            home = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "pmwf_" + Guid.NewGuid().ToString("N"))).FullName;
            GingerAppManager app = new GingerAppManager();
            app.SetHomePath(home);
            ConfigurationLoaderFileProject loader = new ConfigurationLoaderFileProject();
            loader.SetAppManager(app, new ConfigSourceItem());
            Assert.True(loader.Load(Encoding.UTF8.GetBytes(Config(supplier))));
            form = new GingerMainForm { AppManager = app };
            form.Show();
            // The log text is the assertion message, so a failed connector check shows its cause.
            Assert.True(app.CheckDataConnectors(), app.GetLogString());
            app.LoadEntityManagers();
            app.LoadServices();
            // IsType both checks and casts the service with ID 1.
            return Assert.IsType<OfferService>(app.GetService(1));
        }

        // Runs the action while a timer answers the modal windows it opens, in turn.
        internal static void Answering(Action action, params Action<Form>[] answers)
        {
            // Answers are used strictly in order, one for each tick that finds a visible modal
            // form. The queue must be empty at the end, so every answer given has to be used.
            Queue<Action<Form>> queue = new Queue<Action<Form>>(answers);
            Exception error = null;
            using (Timer timer = new Timer { Interval = 100 })
            {
                timer.Tick += (s, e) =>
                {
                    // Takes the first visible modal form in OpenForms order, with no regard to its
                    // caption.
                    Form f = Application.OpenForms.Cast<Form>().FirstOrDefault(x => x.Modal && x.Visible);
                    if (f == null || queue.Count == 0)
                        return;
                    // Dequeued before the call, so a failing answer is not retried; only the first
                    // error is kept, and the form is cancelled so the action can return.
                    try { queue.Dequeue()(f); }
                    catch (Exception ex) { error = error ?? ex; f.DialogResult = DialogResult.Cancel; }
                };
                // Unlike WithDialog, the timer keeps running after an answer, so a window opened
                // later gets the next answer.
                timer.Start();
                action();
            }
            // Rethrown after the timer is disposed and before the empty-queue check.
            if (error != null)
                throw error;
            Assert.Empty(queue);
        }

        /// <summary>
        /// Raises CellContentClick through the protected OnCellContentClick, as a click on a button
        /// or link cell would; the handlers run before this returns.
        /// </summary>
        static void Click(DataGridView grid, int column, int row)
        {
            typeof(DataGridView).GetMethod("OnCellContentClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(grid, new object[] { new DataGridViewCellEventArgs(column, row) });
        }

        /// <summary>
        /// Finds a column by header text; Single throws if no column, or more than one, has that
        /// header.
        /// </summary>
        static int Column(DataGridView grid, string header)
        {
            return grid.Columns.Cast<DataGridViewColumn>().Single(c => c.HeaderText == header).Index;
        }

        // The mail browser from the menu: the account's folders, the supplier's mail listed under its partner; the attachment
        // of a supplier without a price list becomes a new price list of that partner, dated by the mail, in the document window.
        [Fact]
        public void AccountBrowser_ListsSupplierMailAndCreatesPriceListFromAttachment()
        {
            string supplier = MailBox.NewAdress("supplier");
            OfferService svc = Start(supplier, out GingerMainForm form, out string home);
            using (form)
            {
                // The workbook written into the home folder becomes the attachment; its bytes are
                // later compared with the file stored by the service.
                byte[] prices = File.ReadAllBytes(WriteXlsx(home));
                // The "g" format has minute precision, so the date check compares the mail's sent
                // time to the minute.
                DateTime sent = DateTime.Now.AddMinutes(-5);
                MailBox.Put(supplier, "Прайс-лист", sent, "supplier.xlsx", prices);

                svc.AppManager.ConfigMenuExec(svc.AppManager.ConfigManager.MenuItems.Find(41));
                AccountBrowserForOffersDownloadComponent accounts = All(form).OfType<AccountBrowserForOffersDownloadComponent>().Single();
                // A single account node is expected; expanding it shows its folders, among them
                // INBOX and Archive.
                TreeNode node = All(accounts).OfType<TreeView>().Single().Nodes.Cast<TreeNode>().Single();
                node.Expand();
                TreeNode inbox = node.Nodes.Cast<TreeNode>().Single(n => n.Text == "INBOX");
                Assert.Contains("Archive", node.Nodes.Cast<TreeNode>().Select(n => n.Text));
                // Selects the account and INBOX directly, with the objects stored in the node
                // Tags, instead of clicking the tree.
                accounts.AccountSelect((MailAccount)node.Tag, (string)inbox.Tag);

                MailListBrowserForOffersDownloads list = All(form).OfType<MailListBrowserForOffersDownloads>().Single();
                DataGridView grid = All(list).OfType<DataGridView>().Single();
                // Other rows may be present; Single requires exactly one whose sender contains
                // this supplier's address.
                int row = Enumerable.Range(0, grid.RowCount).Single(r => grid[Column(grid, "Отправитель"), r].Value.ToString().Contains(supplier));
                Assert.Equal("Поставщик", grid[Column(grid, "Контрагент"), row].Value);
                Assert.Equal("Прайс-лист", grid[Column(grid, "Тема"), row].Value);
                // Clicking the attachments cell is expected to create one offer document for
                // partner 5, dated with the sent time and named after the attachment, store its
                // bytes under the data path, and show it in the offer view.
                Click(grid, Column(grid, "Вложения"), row);

                IOfferDocument doc = Assert.Single(svc.OfferDocuments.Cast<IOfferDocument>());
                Assert.Equal(5, ((OfferDocument)doc).PartnerID);
                Assert.Equal(sent.ToString("g"), doc.DocumentDate.ToString("g"));
                Assert.Equal("supplier.xlsx", doc.SourceFileName);
                Assert.Contains(Directory.GetFiles(svc.GetDataPath()), f => File.ReadAllBytes(f).SequenceEqual(prices));
                Assert.Same(doc, All(form).OfType<OfferViewControl>().Single().DocumentOffer);

                // the same browser opened by the offer service
                svc.ShowMail();
                // Exactly one control of this type is expected after ShowMail.
                Assert.Single(All(form).OfType<AccountBroserForOffersDownload>());
            }
        }

        /// <summary>
        /// A header row and two price rows; read with the column mapping of the detector test (0
        /// ID, 1 name, 2 price), they become "A-1 5000" and "A-9 2700".
        /// </summary>
        static byte[] NewPrices()
        {
            using (ExcelPackage p = new ExcelPackage())
            {
                p.Workbook.Worksheets.Add("Прайс").Cells["A1"].LoadFromArrays(new[] { new object[] { "Артикул", "Наименование", "Цена" },
                    new object[] { "A-1", "Chanel Chance EDT 100ml", 5000 }, new object[] { "A-9", "Hugo Boss Bottled EDT 50ml", 2700 } });
                return p.GetAsByteArray();
            }
        }

        // The mail detector from the menu finds the supplier's mail newer than its price list, marks it ready and updates the
        // price list's rows and date from the attachment.
        [Fact]
        public void MailDetect_FindsNewerPriceListAndUpdatesOffer()
        {
            string supplier = MailBox.NewAdress("supplier");
            OfferService svc = Start(supplier, out GingerMainForm form, out string home);
            using (form)
            {
                IOfferDocument doc = null;
                // Creating an offer from the file opens a modal mapping form. The answer maps the
                // first three columns on sheet 0's mapper, adding that mapper if it is absent, and
                // presses "Загрузить".
                Answering(() => doc = svc.ExecuteNewOfferFromFile(WriteXlsx(home), null, false), f =>
                {
                    NewOfferAndMappingControl ctrl = All(f).OfType<NewOfferAndMappingControl>().Single();
                    OfferRowsLoaderExcel excel = (OfferRowsLoaderExcel)ctrl.Document.LoaderSourceRows;
                    OfferSourceColumnMapper m = excel.GetMapper(0) ?? excel.AddMapper(0);
                    m.SetMappedInfo(m.NativeID, 0);
                    m.SetMappedInfo(m.NativeName, 1);
                    m.SetMappedInfo(m.NativePrice, 2);
                    All(f).OfType<Button>().Single(b => b.Text == "Загрузить").PerformClick();
                });
                ((OfferDocument)doc).PartnerID = 5;
                // Dating the list two days back and saving the titles leaves it older than the
                // mail sent ten minutes ago, which the detector opened next is expected to find.
                doc.DocumentDate = DateTime.Today.AddDays(-2);
                svc.SaveDocumentTitles();
                DateTime sent = DateTime.Now.AddMinutes(-10);
                MailBox.Put(supplier, "Прайс", sent, "price.xlsx", NewPrices());

                svc.AppManager.ConfigMenuExec(svc.AppManager.ConfigManager.MenuItems.Find(43));
                OfferMailDetectControlComponent detect = All(form).OfType<OfferMailDetectControlComponent>().Single();
                DataGridView grid = All(detect).OfType<VirtualDataGridView>().Single();
                Assert.Equal(1, grid.RowCount);
                Assert.Equal("Готов к загрузке", grid[Column(grid, "Статус"), 0].Value);
                Assert.Equal("price.xlsx", grid[Column(grid, "Вложение для загрузки"), 0].Value);
                // Column 0 is the check mark that "Обновить отмеченные" acts on; the row is
                // expected to be checked already.
                Assert.True((bool)grid[0, 0].Value);
                // the preview button (column 12) shows the message read from the server
                Click(grid, 12, 0);
                // Found right after the click without a timer, so the preview is expected to open
                // non-modally; the using block disposes it.
                using (Form preview = Application.OpenForms.Cast<Form>().Single(f => f.Text == "Сообщение"))
                    Assert.Equal("Добрый день, Прайс", All(preview).OfType<MailMessageInfoViewControl>().Single().Controls.OfType<TextBox>().Single().Text.Trim());

                // The update asks for one confirmation, answered with OK.
                Answering(() => All(detect).OfType<ToolStrip>().Single().Items.Cast<ToolStripItem>().Single(i => i.Text == "Обновить отмеченные").PerformClick(),
                    f => f.DialogResult = DialogResult.OK);

                // The rows now come from the mailed workbook, and the date from the mail.
                Assert.Equal(new[] { "A-1 5000", "A-9 2700" }, doc.Rows.Cast<IOfferRow>().Select(r => r.NativeID + " " + r.NativePrice));
                Assert.Equal(sent.ToString("g"), doc.DocumentDate.ToString("g"));
            }
        }
    }
}
