/*
 * Immutable description of one filtering method: its FilteringMethodType, text, full and short
 * display texts and the TextAvailable flag, all set by the constructor.
 */
namespace GingerCore.Data
{
    public class FilteringMethod
    {
        public FilteringMethod(FilteringMethodType ft, string txt, string dsp, string sht, bool txtAvailable)
        {
            Type = ft;
            Text = txt;
            DisplayText = dsp;
            ShortDisplayText = sht;
            TextAvailable = txtAvailable;
        }

        public bool TextAvailable { get; }

        public string Text { get; }

        public string DisplayText { get; }

        public string ShortDisplayText { get; }

        public FilteringMethodType Type { get; }
    }
}
