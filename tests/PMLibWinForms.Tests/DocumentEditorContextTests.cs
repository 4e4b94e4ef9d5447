/*
 * Loads request document 1 through the shell, shows it, and reaches the same offer choice by two
 * routes. One is the by-context selector opened from the document's menu item; the other is the
 * custom field editor opened by double-clicking the offer row of the values grid. Each route opens
 * a modal selection form, and the pick answer clicks the button for a word from the document's
 * name, selects the first listed offer and presses "Выбрать". The selector is expected to store
 * offer row 4 both in the database and in the document's values, and the editor to restore 4 after
 * the value is cleared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using GingerCore;
using GingerWinForms;
using Xunit;
using static PMLibWinForms.Tests.SelfOfferAndPerfumeScreens;

namespace PMLibWinForms.Tests
{
    // A request document (its name and an offer code) in the document window: the offer code's field editor and the
    // document's by-context selector work on the document's name; the window shows and keeps the selector's stored choice.
    public class DocumentEditorContextTests
    {
        [Fact]
        public void DocumentFieldEditorAndSelector_SearchTheDocumentsName()
        {
            GingerAppManager app = Start(Table(60, "Requests", "CREATE TABLE Requests (ID INTEGER PRIMARY KEY, Name TEXT, OfferRowID INT); INSERT INTO Requests VALUES (1, 'Gucci Bloom', NULL)")
                + Command(61, 5, "SELECT ID, Name, OfferRowID FROM Requests WHERE ID = @ID", "ID:Int64")
                + Command(62, 2, "UPDATE Requests SET OfferRowID = @OfferRowID WHERE ID = @ID", "OfferRowID:Int32", "ID:Int32")
                + "<ConfigDocument><ID>63</ID><DisplayName>Запрос</DisplayName><DataConnectorID>1</DataConnectorID><PrimaryKey>ID</PrimaryKey><DocumentIDFieldName>ID</DocumentIDFieldName>"
                + "<CommandSelectRowID>61</CommandSelectRowID><CommandUpdateID>62</CommandUpdateID><DataFieldsID>64,65,66</DataFieldsID></ConfigDocument>"
                + Field(64, "ID", 1, "Int64") + Field(65, "Name", 0, "String")
                + "<ConfigDataField><ID>66</ID><ColumnName>OfferRowID</ColumnName><Caption>Предложение</Caption><ValueType>1</ValueType><DataTypeName>System.Int32</DataTypeName>"
                + "<DataFieldTypeName>GingerCore.DataFieldWithCustomEditor, GingerCore</DataFieldTypeName><DataFieldProperties>" + Props("EditorComponentID", "67") + "</DataFieldProperties></ConfigDataField>"
                + Component(67, "PMLibWinForms.SelectOfferByWordFieldEditorComponent, PMLibWinForms", "OfferServiceID", "7", "NativeNameContextFieldName", "Name")
                + Component(68, "PMLibWinForms.OfferSelectByContextComponent, PMLibWinForms", "OfferServiceID", "7", "FieldNameWithSearchName", "Name", "OnSelectCommandExecuteCommandID", "62", "OfferRowIDParameterContextName", "OfferRowID")
                + "<ConfigMenuItem><ID>69</ID><DisplayName>Подобрать предложение</DisplayName><OwnerCategory>1</OwnerCategory><OwnerObjectID>63</OwnerObjectID><Action>2</Action><ComponentID>68</ComponentID></ConfigMenuItem>",
                new List<string>(), out GingerMainForm form);
            using (form)
            {
                // The key is a long (1L), matching the Int64 type of the select command's ID
                // parameter.
                IGingerDocument doc = app.GetDocument(63, 1L);
                Assert.True(app.ShowDocument(doc));
                // Matched by runtime type name; Single requires exactly one control with that name
                // in the form.
                Control window = All(form).Single(c => c.GetType().Name == "DocumentViewControl");
                // pick takes a search word and returns the answer for the modal form; word buttons
                // are matched ignoring case, so lower-case words match words taken from the name.
                Func<string, Action<Form>> pick = word => f =>
                {
                    All(f).OfType<WordInfoButton>().Single(b => b.Info.InputWord.Equals(word, StringComparison.OrdinalIgnoreCase)).PerformClick();
                    All(f).OfType<ListView>().Single().SelectedIndices.Add(0);
                    All(f).OfType<Button>().Single(b => b.Text == "Выбрать").PerformClick();
                };

                // Looks through every tool strip of the window, since both the menu item and
                // "Сохранить" are expected among them.
                Func<string, ToolStripItem> button = text => All(window).OfType<ToolStrip>().SelectMany(t => t.Items.Cast<ToolStripItem>()).Single(i => i.Text == text);
                Answering(() => button("Подобрать предложение").PerformClick(), pick("gucci"));
                // The selector writes at once: the row holds 4 before Save is pressed, and still
                // holds 4 after it.
                Assert.Equal(new[] { "4" }, Query(app, "SELECT OfferRowID FROM Requests WHERE ID = 1"));
                Assert.Equal(4, doc.ValuesController.GetValue("OfferRowID"));
                button("Сохранить").PerformClick();
                Assert.Equal(new[] { "4" }, Query(app, "SELECT OfferRowID FROM Requests WHERE ID = 1"));

                // Cleared in memory only, so the editor route starts from an empty field while the
                // database still holds 4.
                doc.ValuesController.SetValue("OfferRowID", null);
                DataGridView values = All(window).OfType<DataGridView>().Single(g => g.GetType().Name == "ValuesGrid");
                int row = values.Rows.Cast<DataGridViewRow>().Single(r => (string)r.Cells[0].Value == "Предложение").Index;
                // OnCellDoubleClick is protected, so it is invoked by reflection to raise
                // CellDoubleClick on the value cell (column 1) of the "Предложение" row, as a
                // double-click would.
                Answering(() => typeof(DataGridView).GetMethod("OnCellDoubleClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                    .Invoke(values, new object[] { new DataGridViewCellEventArgs(1, row) }), pick("bloom"));
                Assert.Equal(4, doc.ValuesController.GetValue("OfferRowID"));
            }
        }
    }
}
