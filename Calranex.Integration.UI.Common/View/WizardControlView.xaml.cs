using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Calranex.Integration.UI.Common.ViewModel;

namespace Calranex.Integration.UI.Common.View
{
    /// <summary>
    /// Shows the current page of the WizardControlViewModel it is bound to: the page's view is made
    /// afresh from its ViewType each time the page is shown, with the page's view model as its DataContext.
    /// </summary>
    public partial class WizardControlView : UserControl
    {
        public WizardControlView()
        {
            InitializeComponent();
            DataContextChanged += (sender, e) =>
            {
                if (e.OldValue is INotifyPropertyChanged oldWizard)
                    oldWizard.PropertyChanged -= Wizard_PropertyChanged;
                if (e.NewValue is INotifyPropertyChanged newWizard)
                    newWizard.PropertyChanged += Wizard_PropertyChanged;
                ShowCurrentPage();
            };
        }

        void Wizard_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CurrentPage")
                Dispatcher.Invoke(new Action(ShowCurrentPage));
        }

        void ShowCurrentPage()
        {
            CompleteStep step = (DataContext as WizardControlViewModel)?.CurrentPage;
            FrameworkElement view = null;
            if (step != null)
            {
                // The view models hand their grids new tables after Back without notice, so a view
                // made afresh reads its view model when the page is shown.
                view = (FrameworkElement)Activator.CreateInstance(step.ViewType);
                view.DataContext = step.ViewModel;
            }
            stepHost.Content = view;
        }
    }
}
