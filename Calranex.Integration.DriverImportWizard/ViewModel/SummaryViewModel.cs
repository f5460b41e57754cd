/*
 * Final wizard page that only displays SummaryText. Navigation both ways is refused; the worker
 * fills the text and then calls UpdateUI, since the auto-property raises no change notification on
 * its own.
 */
using Calranex.Integration.UI.Common.ViewModel;

namespace Calranex.Integration.DriverImportWizard.ViewModel
{
    class SummaryViewModel : WizardControlViewModelBase
    {
        /// <summary>
        /// Gets the display name.
        /// </summary>
        public override string DisplayName
        {
            get { return "Summary of Driver Import Wizard"; }
        }

        /// <summary>
        /// There is no next page
        /// </summary>
        /// <returns></returns>
        public override bool IsValidToMoveNext()
        {
            return false;
        }

        /// <summary>
        /// There is no back page.
        /// </summary>
        /// <returns></returns>
        public override bool IsValidToMoveBack()
        {
            return false;
        }

        public string SummaryText
        {
            get;
            set;
        }

        public void UpdateUI()
        {
            OnPropertyChanged("SummaryText");
        }
    }
}
