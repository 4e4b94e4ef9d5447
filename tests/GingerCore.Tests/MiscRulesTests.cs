using System;
using System.Data;
using GingerCore.Data;
using GingerCore.Mail;
using Xunit;

namespace GingerCore.Tests
{
    public class MiscRulesTests
    {
        // A context-dependent condition: the template takes the row's values, then MathParser computes it.
        [Fact]
        public void ConditionTemplate_IsComputedFromContext()
        {
            ConditionChecker checker = new ConditionCheckerDecimalGreat { ConditionTemplate = "([Price]+1)*2-[Price]/2" };
            GingerContext context = new GingerContext();
            context.Add("Price", 10);
            Assert.True(checker.ResetConditionValue(context));
            Assert.Equal(17m, checker.ConditionValue);
            Assert.True(checker.Check(17.5m));
            Assert.False(checker.Check(17m));
            Assert.Null(new ConditionCheckerDecimal().EvaluateCondition("abc*2"));
        }

        // SQLite gives integer columns as Int64; a template changed from a context-dependent one to a plain one is taken anew.
        [Fact]
        public void IntegerCondition_ChecksLongValuesAndTakesTheChangedTemplate()
        {
            ConditionChecker checker = new ConditionCheckerIntegerGreat { ConditionTemplate = "[Limit]" };
            checker.ConditionTemplate = "5";
            Assert.True(checker.ResetConditionValue());
            Assert.True(checker.Check(7L));
            Assert.False(checker.Check((short)3));
            checker.ConditionTemplate = "10";
            Assert.True(checker.ResetConditionValue());
            Assert.False(checker.Check(7L));
        }

        // Markup rules from 0 (x1) and from 1.00 (x2): a price between 0.99 and 1.00 takes the first rule,
        // and a rule from 0.50 (x3) added after a calculation is sorted in before the next one.
        [Fact]
        public void PriceMarkup_FractionalPriceAndRuleAddedLater_TakeTheirRule()
        {
            PriceMarkupCollection rules = new PriceMarkupCollection();
            rules.Add(100, 2m, 0m);
            Assert.Equal(0.995m, rules.Calculate(0.995m, PriceMarkupCollection.CalculateFirst.Koefficient));
            rules.Add(50, 3m, 0m);
            Assert.Equal(1.8m, rules.Calculate(0.6m, PriceMarkupCollection.CalculateFirst.Koefficient));
        }

        // A number written with the decimal comma of the current culture keeps its value.
        [Fact]
        public void DecimalCommaString_IsReadInCurrentCulture()
        {
            System.Globalization.CultureInfo saved = System.Threading.Thread.CurrentThread.CurrentCulture;
            try
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("ru-RU");
                Assert.Equal(1.5m, ValueUtils.ValueAsDecimal("1,5", 0m));
                Assert.Equal(1.5d, ValueUtils.ValueAsDouble("1,5", 0d));
                Assert.Equal(1.5f, ValueUtils.ValueAsFloat("1,5", 0f));
                Assert.Equal(2.5m, ValueUtils.ValueAsDecimal("2.5", 0m));
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = saved;
            }
        }

        [Fact]
        public void TemplateByFieldsDisplayValues_ReplacesKnownFieldsOnly()
        {
            ValueControllerSet set = new ValueControllerSet((GingerAppManager)null);
            DataTable table = new DataTable();
            ValueController name = new ValueController(table.Columns.Add("Name", typeof(string)));
            set.Add(name);
            name.Value = "Иванов";
            Assert.Equal("Клиент Иванов [Missing]", set.ReplaceTemplateByFieldsDisplayValues("Клиент [Name] [Missing]"));
        }

        // An edit after the first value is taken back by RejectChanges.
        [Fact]
        public void RejectChanges_RestoresTheFirstValue()
        {
            DataTable table = new DataTable();
            ValueController name = new ValueController(table.Columns.Add("Name", typeof(string)));
            name.Value = "Иванов";
            name.Value = "Петров";
            name.RejectChanges();
            Assert.Equal("Иванов", name.Value);
        }

        // MailService keeps loaded headers in a TypedDataTable and the scan reads them back.
        [Fact]
        public void MailHeaders_SurviveTypedDataTable()
        {
            TypedDataTable<MailMessageInfo> table = new TypedDataTable<MailMessageInfo>();
            table.Add(new MailMessageInfo { UID = 7, FromAdress = "a@b.ru", Date = new DateTime(2024, 5, 1), AttachmentFileNames = "price.xlsx;logo.png" });
            table.Add(new MailMessageInfo { UID = 8 });
            MailMessageInfo first = table.GetObject(0);
            Assert.Equal(new DateTime(2024, 5, 1), first.Date);
            Assert.Equal(new[] { "price.xlsx", "logo.png" }, first.GetAttachemtFileNames());
            Assert.Null(table.GetObject(1).Date);
        }
    }
}
