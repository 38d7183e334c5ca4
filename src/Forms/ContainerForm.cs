using System.Drawing;
using System.Windows.Forms;

namespace Lorvalor.Platform.Sandwich.Forms
{
	/// <summary>
	/// Borderless black wrapper form that hosts a WinForms control inside a placeholder.
	/// </summary>
	internal class ContainerForm: Form
	{
		/// <summary>
		/// Showing it does not take focus from the WPF window.
		/// </summary>
		protected override bool ShowWithoutActivation
		{
			get { return true; }
		}

		public ContainerForm()
		{
			InitializeComponent();
		}

		/// <summary>
		/// This form is a wrapper with no title and
		/// black background that model the placeholer
		/// where it is docked-in.
		/// </summary>
		private void InitializeComponent()
		{
			SuspendLayout();

			BackColor       = Color.Black;
			ClientSize      = new Size(284, 262);
			FormBorderStyle = FormBorderStyle.None;
			Name            = "ContainerForm";
			ShowInTaskbar   = false;
			ResumeLayout(false);
		}
	}
}
