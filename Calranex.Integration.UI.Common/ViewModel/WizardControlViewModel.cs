/*
 * Tracks which wizard page is showing and keeps the Back and Next enables in step with it. Every
 * move goes through the CurrentPageIndex setter, which recomputes both enables from the position
 * and announces CurrentPage. That setter reads pages.Count, so Pages must be set before any index,
 * and setting Pages always returns to the first page. Finish runs a virtual action that is empty
 * here.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using Calranex.Integration.Types;
using Calranex.Integration.UI.Common.Command;

namespace Calranex.Integration.UI.Common.ViewModel
{
    /// <summary>
    /// Steps through a wizard's pages. Back and Next follow the page's position and its own checks;
    /// Finish is off until a wizard turns it on; Cancel asks the owner to close.
    /// </summary>
    public class WizardControlViewModel : NotifyPropertyChanged
    {
        public delegate void CloseButtonHandlerDelegate();

        public event CloseButtonHandlerDelegate CloseButtonHandler;

        ReadOnlyCollection<CompleteStep> pages;
        int currentPageIndex;
        bool enableBackButton, enableNextButton, enableFinishButton;
        string finishButtonContent = "Finish", finishButtonToolTip;

        public ReadOnlyCollection<CompleteStep> Pages
        {
            get { return pages; }
            set
            {
                pages = value;
                OnPropertyChanged("Pages");
                // Goes through the property, not the field, so the enables are recomputed and
                // CurrentPage is raised for the new collection.
                CurrentPageIndex = 0;
            }
        }

        public int CurrentPageIndex
        {
            get { return currentPageIndex; }
            set
            {
                currentPageIndex = value;
                EnableBackButton = value > 0;
                // Position alone decides these. With three pages, index 0 enables only Next, 1
                // enables both and 2 enables only Back; with one page neither is on.
                EnableNextButton = value < pages.Count - 1;
                OnPropertyChanged("CurrentPageIndex");
                OnPropertyChanged("CurrentPage");
            }
        }

        public CompleteStep CurrentPage
        {
            // Null until Pages is set. There is no bounds check, so the index must lie within
            // pages.
            get { return pages == null ? null : pages[currentPageIndex]; }
        }

        public bool CanMoveToNextPage
        {
            // Unlike EnableNextButton, this also asks the current page's view model whether it may
            // be left forward.
            get { return CurrentPage != null && currentPageIndex < pages.Count - 1 && CurrentPage.ViewModel.IsValidToMoveNext(); }
        }

        public bool CanMoveToPreviousPage
        {
            // Short-circuiting skips the page's own check on the first page; above zero, pages
            // must already be set.
            get { return currentPageIndex > 0 && CurrentPage.ViewModel.IsValidToMoveBack(); }
        }

        public bool EnableBackButton
        {
            get { return enableBackButton; }
            set { enableBackButton = value; OnPropertyChanged("EnableBackButton"); }
        }

        public bool EnableNextButton
        {
            get { return enableNextButton; }
            set { enableNextButton = value; OnPropertyChanged("EnableNextButton"); }
        }

        public bool EnableFinishButton
        {
            get { return enableFinishButton; }
            set { enableFinishButton = value; OnPropertyChanged("EnableFinishButton"); }
        }

        public string FinishButtonContent
        {
            get { return finishButtonContent; }
            set { finishButtonContent = value; OnPropertyChanged("FinishButtonContent"); }
        }

        public string FinishButtonToolTip
        {
            get { return finishButtonToolTip; }
            set { finishButtonToolTip = value; OnPropertyChanged("FinishButtonToolTip"); }
        }

        public ICommand BackCommand
        {
            get { return new CustomCommand(MoveToPreviousPage); }
        }

        public ICommand NextCommand
        {
            get { return new CustomCommand(MoveToNextPage); }
        }

        public ICommand FinishCommand
        {
            get { return new CustomCommand(FinishAction); }
        }

        public ICommand CancelCommand
        {
            get { return new CustomCommand(() => CloseButtonHandler?.Invoke()); }
        }

        protected virtual void MoveToNextPage()
        {
            // Does nothing on the last page. Moving through the property keeps the enables and
            // notifications in step.
            if (currentPageIndex < pages.Count - 1)
                CurrentPageIndex++;
        }

        protected virtual void MoveToPreviousPage()
        {
            if (currentPageIndex > 0)
                CurrentPageIndex--;
        }

        /// <summary>
        /// Does nothing in this class; being virtual, it lets a derived wizard give Finish its
        /// work.
        /// </summary>
        protected virtual void FinishAction()
        {
        }
    }
}
