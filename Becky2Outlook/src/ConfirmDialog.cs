using System.Drawing;
using System.Windows.Forms;

namespace Becky2Outlook
{
	/// <summary>
	/// The confirmation dialog of the import windows: a message, an optional detail control and one
	/// button per choice. Each button's Name is "choice{index}".
	/// </summary>
	public class ConfirmDialog : Form
	{
		public int Choice { get; private set; } = -1;

		public ConfirmDialog(string title, string message, Control detail, params string[] choices)
		{
			this.Text = title;
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.StartPosition = FormStartPosition.CenterParent;
			this.MinimizeBox = false;
			this.MaximizeBox = false;
			var label = new Label() { Text = message, Location = new Point(12, 12), AutoSize = true, MaximumSize = new Size(520, 0) };
			this.Controls.Add(label);
			int top = 12 + label.PreferredHeight + 12;
			if (detail != null)
			{
				detail.Location = new Point(12, top);
				this.Controls.Add(detail);
				top += detail.Height + 12;
			}
			int left = 12;
			for (int i = 0; i < choices.Length; i++)
			{
				int index = i;
				var button = new Button() { Name = "choice" + i, Text = choices[i], Location = new Point(left, top), AutoSize = true };
				button.Click += (s, e) => { Choice = index; DialogResult = DialogResult.OK; };
				this.Controls.Add(button);
				left += button.PreferredSize.Width + 8;
			}
			this.ClientSize = new Size(System.Math.Max(left + 4, 544), top + 40);
		}

		/// <summary>
		/// Shows the dialog and returns the index of the chosen button, -1 when it was closed.
		/// </summary>
		public static int Ask(IWin32Window owner, string title, string message, Control detail, params string[] choices)
		{
			using (var dialog = new ConfirmDialog(title, message, detail, choices))
			{
				dialog.ShowDialog(owner);
				return dialog.Choice;
			}
		}
	}
}
