/*
 * Ties a WinForms form shown inside a placeholder to a ChildPositionFixer. The form's move and
 * resize events go to the fixer as partial rectangles. The fixer's Hidden and Shown events disable
 * and hide, or enable and show, the form. Either the form closing or the fixer reporting Destroyed
 * raises ContentGone, and Dispose detaches every handler and disposes the fixer.
 */
using System;
using System.Windows;
using System.Windows.Forms;
using Lorvalor.Platform.Sandwich.Interfaces;

namespace Lorvalor.Platform.Sandwich.Utils.Sandwich
{
	internal class FormObserver: ISandwichObserver
	{
		public event EventHandler ContentGone;

		private readonly ChildPositionFixer _fixer;
		private readonly Form _form;

		public FormObserver(Form form, UIElement placeholder)
		{
			_form = form;
			_form.LocationChanged += Form_LocationChanged;
			_form.Resize += Form_Resize;
			_form.Closed += Form_Closed;

			// Reading form.Handle creates the native window if it does not exist yet, so the fixer
			// always gets a real handle.
			_fixer = new ChildPositionFixer(form.Handle, placeholder);
			_fixer.Destroyed += Fixer_Destroyed;
			_fixer.Hidden += Fixer_Hidden;
			_fixer.Shown += Fixer_Shown;
		}


		public void Dispose()
		{
			_form.LocationChanged -= Form_LocationChanged;
			_form.Resize -= Form_Resize;
			_form.Closed -= Form_Closed;
			_fixer.Destroyed -= Fixer_Destroyed;
			_fixer.Hidden -= Fixer_Hidden;
			_fixer.Shown -= Fixer_Shown;
			_fixer.Dispose();
		}


		private void Fixer_Shown(object sender, EventArgs e)
		{
			_form.Enabled = true;
			_form.Visible = true;
		}


		private void Fixer_Hidden(object sender, EventArgs eventArgs)
		{
			_form.Enabled = false;
			_form.Visible = false;
		}


		private void Fixer_Destroyed(object sender, EventArgs e)
		{
			OnContentGone();
		}


        private void Form_Resize(object sender, EventArgs eventArgs)
		{
			// DIMENSION_UNDEFINED marks the position fields as unchanged; only the size is passed.
			_fixer?.FixRectangle(new Int32Rect(ChildPositionFixer.DIMENSION_UNDEFINED, ChildPositionFixer.DIMENSION_UNDEFINED, _form.Bounds.Width, _form.Bounds.Height));
		}


		private void Form_LocationChanged(object sender, EventArgs e)
		{
			// DIMENSION_UNDEFINED marks the size fields as unchanged; only the position is passed.
			_fixer?.FixRectangle(new Int32Rect(_form.Bounds.Left, _form.Bounds.Top, ChildPositionFixer.DIMENSION_UNDEFINED, ChildPositionFixer.DIMENSION_UNDEFINED));
		}


		private void Form_Closed(object sender, EventArgs e)
		{
			// Listeners are told first; Dispose then unhooks the form and the fixer, so no further
			// events arrive from them.
			OnContentGone();
			Dispose();
		}


		protected virtual void OnContentGone()
		{
			ContentGone?.Invoke(this, EventArgs.Empty);
		}


		public void EnableWindow()
		{
			_form.Enabled = true;
		}


		public void Close()
		{
			_form.Close();
		}
	}
}
