using System;

namespace Lorvalor.Platform.Sandwich.Interfaces
{
	/// <summary>
	/// Event subscription contract for observed content (e.g. <c>Process.Exited</c>)
	/// </summary>
	public interface ISandwichObserver: IDisposable
	{
		/// <summary>
		/// Raised when the hosted content closes or its window is destroyed.
		/// </summary>
		event EventHandler ContentGone;


		void EnableWindow();
        void Close();
    }
}
