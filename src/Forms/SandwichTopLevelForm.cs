/*
 * WinForms form of 284 by 261 client pixels, icon loaded from its resources.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Lorvalor.Platform.Sandwich.Forms
{
	public class SandwichTopLevelForm: Form
	{
		public SandwichTopLevelForm()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			var resources = new ComponentResourceManager(typeof(SandwichTopLevelForm));

			SuspendLayout();
			ClientSize = new Size(284, 261);
			Icon       = (Icon)resources.GetObject("$this.Icon");
			Name       = "SandwichTopLevelForm";
			ResumeLayout(false);
		}
	}
}
