using System;

namespace Lorvalor.Platform.Sandwich.Exceptions
{
	/// <summary>
	/// When general Register method is called.
	/// Probably occurs when argument is null.
	/// </summary>
	public class CannotRegisterException: Exception
	{
		public CannotRegisterException() { }
		public CannotRegisterException(String message) : base(message) {}
	}


	/// <summary>
	/// When creation of top-level window failed
	/// </summary>
	public class TopLevelFormCreationFailedException: Exception
	{
		public TopLevelFormCreationFailedException() { }
		public TopLevelFormCreationFailedException(String message) : base(message) {}
	}


	/// <summary>
	/// When tool is already registered for ParentWindow
	/// and its top-level window
	/// </summary>
	public class WindowAlreadyRegisteredException: Exception
	{
		public WindowAlreadyRegisteredException() { }
	}


	/// <summary>
	/// When finding unregistered window for ParentWindow
	/// and its top-level window
	/// </summary>
	internal class WindowNotRegisteredException: Exception
	{
		public WindowNotRegisteredException() { }
	}
	/// <summary>
	/// Occurs when a placeholder that already has content is registered again.
	/// </summary>
	public class PlaceholderAlreadyHasContent: InvalidOperationException
	{
		public PlaceholderAlreadyHasContent() {}
	}
}
