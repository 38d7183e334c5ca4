/*
 * Contract for a placeholder holding content and its observer, raising Registered and Crashed
 * events.
 */
using System.Windows;

namespace Lorvalor.Platform.Sandwich.Interfaces
{
    public interface ISandwichPlaceholder
    {
		ISandwichObserver ContentObserver { get; }
        object            Content         { get; set; }

        event RoutedEventHandler Registered;
		event RoutedEventHandler Crashed;
	}
}
