using Calranex.Integration.Types;

namespace Calranex.Integration.UI.Common.ViewModel
{
    /// <summary>
    /// The view model of one wizard page: its title, whether the wizard may leave it forwards or
    /// backwards, and the message shown when it may not.
    /// </summary>
    public abstract class WizardControlViewModelBase : NotifyPropertyChanged
    {
        string errorMessage;

        public abstract string DisplayName { get; }

        public string ErrorMessage
        {
            get { return errorMessage; }
            set
            {
                errorMessage = value;
                OnPropertyChanged("ErrorMessage");
            }
        }

        public abstract bool IsValidToMoveNext();

        public abstract bool IsValidToMoveBack();
    }
}
