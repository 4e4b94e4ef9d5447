/*
 * Shows a scrollable flow of fixed-size picture boxes, one for each non-blank link passed to
 * SetImageLinks, and each box loads its image asynchronously from its link.
 */
using System.Windows.Forms;

namespace PMLibWinForms
{
    /// <summary>
    /// Просмотр картинок аромата по ссылкам
    /// </summary>
    public class FraImagePicturesPreviewControl : UserControl
    {
        private FlowLayoutPanel flowLayoutPanel1 = new FlowLayoutPanel { Dock = DockStyle.Fill, AutoScroll = true };

        public FraImagePicturesPreviewControl()
        {
            Controls.Add(flowLayoutPanel1);
        }

        public void SetImageLinks(string[] links)
        {
            // Clearing first makes each call replace the earlier pictures instead of adding to
            // them.
            flowLayoutPanel1.Controls.Clear();
            foreach (string link in links)
            {
                if (string.IsNullOrWhiteSpace(link))
                    continue;
                PictureBox pb = new PictureBox { Width = 250, Height = 330, SizeMode = PictureBoxSizeMode.Zoom };
                flowLayoutPanel1.Controls.Add(pb);
                pb.LoadAsync(link);
            }
        }
    }
}
