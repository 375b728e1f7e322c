/*
 * The shared base of all view models, with observable property support.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace PelraNex.ViewModels;

public abstract class ViewModelBase : ObservableObject
{
}
