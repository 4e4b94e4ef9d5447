/*
 * Runs the main form over an in-memory configuration where component 42 exports the Goods rows to
 * FTP and menu item 44, under the top-level "Экспорт" item 43, runs it. Before the run, the test
 * opens the "Настройки: Товары на FTP..." entry, which is not among the configured items. It types
 * file name, FTP address, user and password into that entry's property grid and accepts. The
 * export run afterwards must then leave goods.xlsx in the local FTP server's folder.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DataServices.Tests;
using GingerWinForms;
using Xunit;
using static PMLibWinForms.Tests.SelfOfferAndPerfumeScreens;

namespace PMLibWinForms.Tests
{
    // The user properties of a menu item's component, set from the main menu.
    public class UserPropertiesTests
    {
        [Fact]
        public void FtpExportWithSettings_SetFromTheMenu_UploadsToTheServer()
        {
            using (FtpServer ftp = new FtpServer())
            {
                Start(Table(40, "Goods", "CREATE TABLE Goods (ID INTEGER PRIMARY KEY, Name TEXT); INSERT INTO Goods VALUES (1, 'Паста')") + Command(41, 0, "SELECT ID, Name FROM Goods")
                    + "<ConfigGingerComponent><ID>42</ID><DisplayName>Товары на FTP</DisplayName><ComponentTypeName>DataServices.FTPExportDataTableComponentWithSettings, DataServices</ComponentTypeName>"
                    + "<ComponentProperties>" + Props("SelectCommandID", "41") + "</ComponentProperties></ConfigGingerComponent>"
                    + "<ConfigMenuItem><ID>43</ID><DisplayName>Экспорт</DisplayName><OwnerCategory>0</OwnerCategory><Action>0</Action></ConfigMenuItem>"
                    + "<ConfigMenuItem><ID>44</ID><DisplayName>Товары на FTP</DisplayName><ParentMenuItemID>43</ParentMenuItemID><OwnerCategory>0</OwnerCategory><Action>2</Action><ComponentID>42</ComponentID></ConfigMenuItem>",
                    new List<string>(), out GingerMainForm form);
                // The form is disposed inside the server's using block, so it closes before the
                // server stops.
                using (form)
                {
                    ToolStripItemCollection export = ((ToolStripMenuItem)form.MainMenuStrip.Items.Cast<ToolStripItem>().Single(i => i.Text == "Экспорт")).DropDownItems;
                    Answering(() => export.Cast<ToolStripItem>().Single(i => i.Text == "Настройки: Товары на FTP...").PerformClick(), f =>
                    {
                        DataGridView grid = All(f).OfType<DataGridView>().Single();
                        foreach (string[] v in new[] { new[] { "Имя файла", "goods.xlsx" }, new[] { "Адрес FTP", ftp.Url }, new[] { "Пользователь", FtpServer.User }, new[] { "Пароль", FtpServer.Password } })
                        {
                            // Single throws when a caption is absent or repeated, so each of the
                            // four rows must exist exactly once; column 1 holds its value.
                            grid.CurrentCell = grid.Rows.Cast<DataGridViewRow>().Single(r => (string)r.Cells[0].Value == v[0]).Cells[1];
                            // BeginEdit creates the editing control that the next line writes
                            // into, and EndEdit commits its text to the cell.
                            grid.BeginEdit(true);
                            grid.EditingControl.Text = v[1];
                            grid.EndEdit();
                        }
                        // The values are accepted before the menu run below, whose upload the
                        // assertion checks.
                        f.AcceptButton.PerformClick();
                    });
                    export.Cast<ToolStripItem>().Single(i => i.Text == "Товары на FTP").PerformClick();
                    Assert.True(File.Exists(Path.Combine(ftp.Dir, "goods.xlsx")));
                }
            }
        }
    }
}
