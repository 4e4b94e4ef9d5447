/*
 * Opens the mail detector from menu item 43 for a supplier whose price list is 15 days old,
 * presses "Запрос прайсов" and answers two modal windows in turn. The first window is only
 * confirmed. The second is the mail form: its grid is checked and then edited to add a second
 * recipient and a unique subject. The subject picks out this one message among those the mail box
 * received.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using GingerCore.Tests;
using GingerWinForms;
using RaltaTec;
using Xunit;
using static PMLibWinForms.Tests.OfferScreensTests;

namespace PMLibWinForms.Tests
{
    public class MailDetectRequestTests
    {
        // "Запрос прайсов" of the mail detector for a supplier whose price list is old: the shell's "Отправить письмо"
        // dialog shows the recipient, subject, body and copy-to-sender; with a second recipient typed in, the mail reaches
        // the local SMTP server for both.
        [Fact]
        public void MailDetect_price_request_dialog_shows_fields_and_mail_reaches_smtp()
        {
            string supplier = MailBox.NewAdress("supplier"), other = MailBox.NewAdress("other"), subject = "Запрос " + Guid.NewGuid().ToString("N");
            OfferService svc = MailScreensTests.Start(supplier, out GingerMainForm form, out string home);
            using (form)
            {
                svc.NewEmptyDocument(5, DateTime.Today.AddDays(-15), string.Empty, "old.xlsx");
                svc.AppManager.ConfigMenuExec(svc.AppManager.ConfigManager.MenuItems.Find(43));
                OfferMailDetectControlComponent detect = All(form).OfType<OfferMailDetectControlComponent>().Single();
                MailScreensTests.Answering(() => All(detect).OfType<ToolStrip>().SelectMany(t => t.Items.Cast<ToolStripItem>()).Single(i => i.Text == "Запрос прайсов").PerformClick(),
                    f => f.DialogResult = DialogResult.OK, f =>
                    {
                        DataGridView grid = All(f).OfType<DataGridView>().Single();
                        Assert.Equal(new[] { "Кому", "Тема", "Текст", "Копию себе" }, grid.Rows.Cast<DataGridViewRow>().Select(r => r.Cells[0].Value));
                        Assert.Equal(supplier, grid[1, 0].Value);
                        // Row 0 is the recipient field, where addresses are separated by "; ", and
                        // row 1 is the subject.
                        foreach (var (row, text) in new[] { (0, supplier + "; " + other), (1, subject) })
                        {
                            grid.CurrentCell = grid[1, row];
                            grid.BeginEdit(false);
                            grid.EditingControl.Text = text;
                            grid.EndEdit();
                        }
                        f.DialogResult = DialogResult.OK;
                    });
                // Both sides are sorted so the order of recipients does not matter, and the box's
                // own address is dropped from the envelope list first.
                Assert.Equal(new[] { other, supplier }.OrderBy(a => a), MailBox.Sent(subject).Single().Headers["X-Envelope-To"].Split(',').Select(a => a.Trim()).Where(a => a != MailBox.Email).OrderBy(a => a));
            }
        }
    }
}
