/*
 * Holds the look of word buttons: three font-style flags and colour sets for selected, minus,
 * available and unavailable words. The System.ComponentModel attributes describe each property for
 * property-grid editing. It also converts these settings to and from one "Name=value;Name=value"
 * string. ToSerializeString writes the properties that ReflectionUtils selects by
 * UserPropertyAttribute. FromSerializeString looks each name up as a public property and reads
 * back only bool and Color values, so a string it produced restores the same settings.
 */
using System;
using System.Text;
using System.Drawing;
using System.ComponentModel;

using GingerCore;
using System.Reflection;

namespace PMLibWinForms {
    public class WordInfoStyler {
        /// <summary>
        /// Used by WordInfoButton only for words with more than one output word; the DefaultValue
        /// attributes match the initialisers, so a grid marks only changed values.
        /// </summary>
        [Category("Стили шрифтов")]
        [DisplayName("Синонимы выделять")]
        [Description("Если вместе со словом используются синонимы выделять жирным")]
        [DefaultValue(false)]
        [UserProperty(true)]
        public bool BoldSynoymCount {
            get;
            set;
        }

        [Category("Стили шрифтов")]
        [DisplayName("Синонимы подчеркивать")]
        [Description("Если вместе со словом используются синонимы выделять подчеркиванием")]
        [DefaultValue(true)]
        [UserProperty(true)]
        public bool UnderlineSynonymCount {
            get;
            set;
        } = true;

        [Category("Стили шрифтов")]
        [DisplayName("Курсив для правил")]
        [Description("Если используется правило для слова выделять курсивам")]
        [DefaultValue(true)]
        [UserProperty(true)]
        public bool ItalicManualInput {
            get;
            set;
        } = true;

        [Category("Выбранные слова")]
        [DisplayName("Фон разрешено")]
        [UserProperty(true)]
        public Color BackColorSelected {
            get;
            set;
        } = Color.White;

        [Category("Минус слова")]
        [DisplayName("Фон минуса")]
        [UserProperty(true)]
        public Color BackColorMinusSelected {
            get;
            set;
        } = Color.LightPink;

        [Category("Доступные слова")]
        [DisplayName("Фон обычного")]
        [UserProperty(true)]
        public Color BackColorUnselected {
            get;
            set;
        } = Color.LightGray;

        [Category("Выбранные слова")]
        [DisplayName("Граница разрешено")]
        [UserProperty(true)]
        public Color BorderColorAllow {
            get;
            set;
        } = Color.DarkBlue;

        [Category("Недоступные слова")]
        [DisplayName("Граница отсутствующего")]
        [UserProperty(true)]
        public Color BorderColorDisallow {
            get;
            set;
        } = Color.DarkRed;

        [Category("Минус слова")]
        [DisplayName("Граница минус")]
        [UserProperty(true)]
        public Color BorderColorMinus {
            get;
            set;
        } = Color.DarkRed;

        [Category("Доступные слова")]
        [DisplayName("Граница обычная")]
        [UserProperty(true)]
        public Color BorderColorInactive {
            get;
            set;
        } = Color.LightGray;

        [Category("Доступные слова")]
        [DisplayName("Наведение обычного")]
        [UserProperty(true)]
        public Color HoverColorAllow {
            get;
            set;
        } = Color.LightBlue;

        [Category("Недоступные слова")]
        [DisplayName("Наведение отсутствующего")]
        [UserProperty(true)]
        public Color HoverColorDisallow {
            get;
            set;
        } = Color.LightPink;

        [Category("Минус слова")]
        [DisplayName("Наведение минус")]
        [UserProperty(true)]
        public Color HoverColorMinus {
            get;
            set;
        } = Color.LightPink;

        [Category("Выбранные слова")]
        [DisplayName("Шрифт выбранного")]
        [UserProperty(true)]
        public Color ForeColorAllow {
            get;
            set;
        } = Color.DarkBlue;

        [Category("Доступные слова")]
        [DisplayName("Шрифт обычного")]
        [UserProperty(true)]
        public Color ForeColorUnselected {
            get;
            set;
        } = Color.Black;

        [Category("Недоступные слова")]
        [DisplayName("Шрифт отсутствующего")]
        [UserProperty(true)]
        public Color ForeColorDisallow {
            get;
            set;
        } = Color.DarkRed;

        [Category("Минус слова")]
        [DisplayName("Шрифт минус")]
        [UserProperty(true)]
        public Color ForeColorMinus {
            get;
            set;
        } = Color.DarkRed;


        public WordInfoStyler()
        {
        }

        /// <summary>
        /// Produces entries such as "ItalicManualInput=True;BackColorSelected=White", with no
        /// leading or trailing separator.
        /// </summary>
        public string ToSerializeString()
        {
            // The property set and its order come from ReflectionUtils, given the
            // UserPropertyAttribute type.
            var props = ReflectionUtils.ExtractPropertiesByAttribute(GetType(), typeof(UserPropertyAttribute));
            var builder = new StringBuilder();
            foreach (var prop in props) {
                object val = prop.GetValue(this);
                if (val != null) {
                    if (builder.Length > 0)
                        builder.Append(";");

                    // Known colours are stored by name; any other colour is stored as its signed
                    // ARGB value, so opaque ARGB 0xFF000001 becomes "-16777215".
                    if (ReflectionUtils.IsTypeOrSubClass(prop.PropertyType, typeof(Color))) {
                        Color color = (Color)val;
                        if (color.IsKnownColor)
                            builder.Append(prop.Name + "=" + color.ToKnownColor().ToString());
                        else
                            builder.Append(prop.Name + "=" + color.ToArgb().ToString());
                    }
                    else
                        builder.Append(prop.Name + "=" + val.ToString());
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// Only names present in the string are changed, so a partial or empty string leaves the
        /// other properties at their current values.
        /// </summary>
        public void FromSerializeString(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
                return;

            string[] values = value.Split(new char[] { ';' });
            foreach (string pair in values) {
                // Pairs must split into exactly two parts: "Name=" gives one part and "A=B=C"
                // gives three, and both are skipped.
                string[] itemPair = pair.Split(new char[] { '=' }, StringSplitOptions.RemoveEmptyEntries);
                if (itemPair.Length == 2) {
                    // Exact, case-sensitive lookup of a public property by name; unknown names are
                    // ignored.
                    PropertyInfo propInfo = GetType().GetProperty(itemPair[0]);
                    if (propInfo != null) {
                        if (ReflectionUtils.IsTypeOrSubClass(propInfo.PropertyType, typeof(Color))) {
                            // Parse to Color - type
                            if (Enum.IsDefined(typeof(KnownColor), itemPair[1])) {
                                Color c = Color.FromName(itemPair[1]);
                                propInfo.SetValue(this, c);
                            }
                            else {
                                int iArgbColor;
                                // A value that is neither a known name nor an integer leaves the
                                // property unchanged.
                                if (int.TryParse(itemPair[1], out iArgbColor)) {
                                    Color c = Color.FromArgb(iArgbColor);
                                    propInfo.SetValue(this, c);
                                }
                            }
                        }
                        else if (propInfo.PropertyType.Equals(typeof(bool))) {
                            bool val;
                            if (bool.TryParse(itemPair[1], out val))
                                propInfo.SetValue(this, val);
                        }
                    }
                }
            }
        }
    }
}
