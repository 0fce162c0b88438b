/*
 * Common base giving view models property change notification via ObservableObject.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace EdTax.ViewModels;

public class ViewModelBase : ObservableObject;
