/*
 * Common base for view models; adds nothing to ObservableObject's change notification.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace TORVIFEN.ViewModels
{
    public class ViewModelBase : ObservableObject
    {
    }
}
