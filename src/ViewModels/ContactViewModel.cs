namespace JalviTix.ViewModels;

public partial class ContactViewModel : ViewModelBase
{
}
