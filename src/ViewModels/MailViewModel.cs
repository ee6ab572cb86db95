namespace JalviTix.ViewModels;

public partial class MailViewModel : ViewModelBase
{
}
