/*
 * Common base of the view models, giving them ObservableObject's property-change notification.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace JalviTix.ViewModels;

public abstract class ViewModelBase : ObservableObject
{
}
