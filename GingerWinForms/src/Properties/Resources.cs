/*
 * Holds the library's images as blank 16x16 bitmaps.
 */
using System.Drawing;

namespace GingerWinForms.Properties
{
    /// <summary>
    /// Картинки библиотеки (пустые заготовки 16x16)
    /// </summary>
    public class Resources
    {
        private static Bitmap Blank()
        {
            return new Bitmap(16, 16);
        }

        /// <summary>
        /// Each bitmap is created once by the static initializer, so every read of a property
        /// returns the same Bitmap instance.
        /// </summary>
        public static Bitmap Collapse_16 { get; } = Blank();
        public static Bitmap Expand_16 { get; } = Blank();
        public static Bitmap earth { get; } = Blank();
        public static Bitmap female_16 { get; } = Blank();
        public static Bitmap male_16 { get; } = Blank();
        public static Bitmap unisex_16 { get; } = Blank();
        public static Bitmap folders_16 { get; } = Blank();
    }
}
