/*
 * Tests the data filtering layer on a five-row table with string, int and DateTime columns. A
 * GingerDataView's filter engine narrows what the view exposes. A DataFieldsFilterBuilder turns
 * tokens and quick-filter words into a string that DataTable.Select runs, and its own Check must
 * give the same verdict on DataRows and on IGingerData items. Other tests cover escaping of
 * quick-filter text, the error raised for an equality token a field cannot take, and round trips
 * of the filter and colour-format builders through their serialize strings. The last test checks
 * per-owner field settings in SettingsManager.
 */
using System;
using System.Data;
using System.Linq;
using GingerCore;
using GingerCore.Data;
using Xunit;

namespace GingerCore.Tests
{
    public class DataFilterTests
    {
        /// <summary>
        /// Rows 0 and 2 share a word in Name and rows 0 and 1 share another, which gives the quick
        /// filter overlapping matches. Rows 3 and 4 differ only by "%" against "0", so an unescaped
        /// LIKE wildcard would match both. Qty is 5, 2, 7, 5, 1 and Made runs from 2020 to 2023.
        /// </summary>
        static DataTable MakeTable()
        {
            DataTable t = new DataTable("Goods");
            t.Columns.Add("Name", typeof(string));
            t.Columns.Add("Qty", typeof(int));
            t.Columns.Add("Made", typeof(DateTime));
            t.Rows.Add("Молоко белое", 5, new DateTime(2020, 1, 1));
            t.Rows.Add("Сыр белый", 2, new DateTime(2021, 1, 1));
            t.Rows.Add("Молоко топлёное", 7, new DateTime(2022, 1, 1));
            t.Rows.Add("Скидка 50% на хлеб", 5, new DateTime(2023, 1, 1));
            t.Rows.Add("Скидка 500 на хлеб", 1, new DateTime(2023, 1, 1));
            return t;
        }

        /// <summary>
        /// Reads Name from the rows the view currently exposes, in view order, so the assertions
        /// see the filter's result.
        /// </summary>
        static string[] Names(DataView view)
        {
            return view.Cast<DataRowView>().Select(r => (string)r["Name"]).ToArray();
        }

        /// <summary>
        /// Wraps a DataRow behind IGingerData so that Check is exercised on its non-DataRow path;
        /// GetValue looks the column up by the field's FieldName.
        /// </summary>
        class Item : IGingerData
        {
            public DataRow Row;
            public object GetValue(DataField df) { return Row[df.FieldName]; }
        }

        [Fact]
        public void GingerDataView_filter_keeps_matching_rows()
        {
            GingerDataView view = new GingerDataView(MakeTable());
            IGingerFilterEngine filter = view.Filter;

            // Both words must match, ignoring case. Only row 0 contains both: row 1 lacks the
            // first word and row 2 lacks the second.
            filter.QuickFilter(new[] { "молоко", "БЕЛ" });
            Assert.True(view.Filtered);
            Assert.Equal(new[] { "Молоко белое" }, Names(view));

            // The new word list replaces the old one. With "молоко" alone, rows 0 and 2 match, and
            // the Qty = 7 token then leaves only row 2.
            filter.QuickFilter(new[] { "молоко" });
            filter.AddEqualityToken(view.DataFields.Find("Qty"), 7);
            Assert.Equal(new[] { "Молоко топлёное" }, Names(view));
            // Only the token's field is reported; the quick-filter words do not appear in
            // GetFilteredFields.
            Assert.Equal(new[] { "Qty" }, filter.GetFilteredFields().Select(f => f.FieldName).ToArray());

            // Clear drops both the quick filter and the token, so the view shows all five rows
            // again.
            filter.Clear();
            Assert.False(filter.FilterExists);
            Assert.Equal(5, view.Count);
        }

        [Fact]
        public void Check_agrees_with_row_filter_string()
        {
            DataTable t = MakeTable();
            DataFieldSet dfs = new DataFieldSet(t);
            dfs.RetrieveDataTable(t);
            DataFieldsFilterBuilder b = new DataFieldsFilterBuilder();
            b.SetDataFields(dfs);

            // Qty < 6 keeps rows 0, 1, 3 and 4 (values 5, 2, 5, 1).
            TokenBase qty = TokenBase.Create(dfs.Find("Qty"));
            qty.SelectedMethod = qty.AvailableMethods.First(m => m.Type == FilteringMethodType.lessThan);
            qty.Parse("6");
            b.Add(qty);
            TokenBase made = TokenBase.Create(dfs.Find("Made"));
            made.SelectedMethod = made.AvailableMethods.First(m => m.Type == FilteringMethodType.lessThan);
            // The date reaches Parse as text formatted in the current culture, so Parse must read
            // that same format. Made < 2022-06-01 keeps rows 0, 1 and 2, and together with the Qty
            // token only rows 0 and 1 remain.
            made.Parse(new DateTime(2022, 6, 1).ToString());
            b.Add(made);

            DataRow[] selected = t.Select(b.GetFilterString());
            Assert.Equal(new[] { "Молоко белое", "Сыр белый" }, selected.Select(r => (string)r["Name"]).OrderBy(n => n).ToArray());
            foreach (DataRow r in t.Rows)
            {
                // For every row, Check must agree with Select, both on the DataRow itself and on
                // the same row wrapped in Item.
                Assert.Equal(selected.Contains(r), b.Check(r));
                Assert.Equal(selected.Contains(r), b.Check(new Item { Row = r }));
            }
        }

        [Fact]
        public void Quick_filter_takes_like_wildcards_literally()
        {
            DataTable t = MakeTable();
            DataFieldSet dfs = new DataFieldSet(t);
            dfs.RetrieveDataTable(t);
            DataFieldsFilterBuilder b = new DataFieldsFilterBuilder();
            b.SetDataFields(dfs);

            // Only row 3 may match. If "%" reached LIKE as a wildcard, row 4 ("500") would match
            // as well.
            b.QuickFilter(new[] { "50%" });
            Assert.Equal(new[] { "Скидка 50% на хлеб" }, t.Select(b.GetFilterString()).Select(r => (string)r["Name"]).ToArray());
            // A quote and an asterisk must still yield a valid Select expression that finds
            // nothing, and Check must give the same answer on a row.
            b.QuickFilter(new[] { "'*" });
            Assert.Empty(t.Select(b.GetFilterString()));
            Assert.False(b.Check(t.Rows[0]));
        }

        [Fact]
        public void Equality_on_field_without_equal_method_is_reported_not_added()
        {
            DataTable t = MakeTable();
            DataFieldSet dfs = new DataFieldSet(t);
            dfs.RetrieveDataTable(t);
            DataFieldsFilterBuilder b = new DataFieldsFilterBuilder();
            string error = null;
            b.ErrorOccured += (s, e) => error = e.Value;

            // SetDataFields is not called here; the test only expects the Made field to be
            // rejected. An ErrorOccured event is raised and the filter stays empty.
            b.AddEqualityToken(dfs.Find("Made"), DateTime.Now);
            Assert.NotNull(error);
            Assert.False(b.FilterExists);
        }

        [Fact]
        public void Serialize_string_restores_filter_and_skips_unknown_fields()
        {
            DataTable t = MakeTable();
            DataFieldSet dfs = new DataFieldSet(t);
            dfs.RetrieveDataTable(t);
            DataFieldsFilterBuilder b = new DataFieldsFilterBuilder();
            b.SetDataFields(dfs);
            b.AddEqualityToken(dfs.Find("Qty"), 5);
            b.QuickFilter(dfs.Find("Name"), new[] { "скидка" });
            string saved = b.GetSerializeString();

            DataFieldsFilterBuilder restored = new DataFieldsFilterBuilder();
            restored.SetDataFields(dfs);
            int changes = 0;
            restored.FilterChanged += (s, e) => changes++;
            // Adds a token for a field that does not exist in the set. Restoring must skip it,
            // fire FilterChanged once for the whole string and rebuild the same filter.
            restored.SetSerializeString(saved.Replace("</UserFilter>", "<Token CheckingField=\"Gone\" Method=\"equal\">1</Token></UserFilter>"));

            Assert.Equal(1, changes);
            Assert.Equal(b.GetFilterString(), restored.GetFilterString());
            Assert.Equal(new[] { "Скидка 50% на хлеб" }, t.Select(restored.GetFilterString()).Select(r => (string)r["Name"]).ToArray());
        }

        [Fact]
        public void Color_format_survives_save_and_colours_by_first_match()
        {
            DataTable t = MakeTable();
            DataFieldSet dfs = new DataFieldSet(t);
            dfs.RetrieveDataTable(t);
            DataField name = dfs.Find("Name"), qty = dfs.Find("Qty");
            DataFieldsColorFormatBuilder saved = new DataFieldsColorFormatBuilder(dfs);
            // Trace against the asserts below. Row 0 (Qty 5) matches only the first rule and gets
            // fore 10 while its back colour stays the default 2. Row 1 (Qty 2) matches the second
            // rule and gets 30 and 40. Row 4 (Qty 1) matches neither, so Check returns false and
            // hands back the defaults instance itself.
            saved.Add(name, qty, FilteringMethodType.moreThan, "4", new ColorsValue { ForeColorValue = 10, BackColorValue = 20 }, true);
            saved.Add(name, qty, FilteringMethodType.equal, "2", new ColorsValue { ForeColorValue = 30, BackColorValue = 40 }, false);

            DataFieldsColorFormatBuilder cb = new DataFieldsColorFormatBuilder(dfs);
            // The rules are checked on a fresh builder loaded from the saved string, so they must
            // survive the round trip.
            cb.SetSerializeString(saved.GetSerializeString());
            ColorsValue defaults = new ColorsValue { ForeColorValue = 1, BackColorValue = 2 };
            ColorsValue c;
            Assert.True(cb.Check(name, t.Rows[0], defaults, out c));
            Assert.Equal(new[] { 10, 2 }, new[] { c.ForeColorValue, c.BackColorValue });
            Assert.True(cb.Check(name, t.Rows[1], defaults, out c));
            Assert.Equal(new[] { 30, 40 }, new[] { c.ForeColorValue, c.BackColorValue });
            Assert.False(cb.Check(name, t.Rows[4], defaults, out c));
            Assert.Same(defaults, c);
        }

        [Fact]
        public void Field_settings_are_stored_and_restored_per_owner()
        {
            SettingsManager sm = new SettingsManager();
            // Settings are keyed by the owner number 7; asking for owner 8 returns an empty set.
            SettingFieldsSet set = new SettingFieldsSet(7);
            set.Add("Name").Width = 120;
            set["Name"].Hidden = true;
            set.Add("Qty").Order = 1;
            sm.SettingFieldsStore(set);

            SettingFieldsSet restored = sm.GetSettingFields(7);
            Assert.Equal(120, restored["Name"].Width);
            Assert.True(restored["Name"].Hidden);
            Assert.Equal(1, restored["Qty"].Order);
            Assert.Empty(sm.GetSettingFields(8));
        }
    }
}
