using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Calranex.Integration.UI.Common.ViewModel;

namespace Calranex.Integration.UI.Common.View
{
    /// <summary>
    /// Shows the current page of the WizardControlViewModel it is bound to: the page's view is made
    /// from its ViewType once, and gets the page's view model as its DataContext each time it is shown.
    /// </summary>
    public partial class WizardControlView : UserControl
    {
        readonly Dictionary<CompleteStep, FrameworkElement> views = new Dictionary<CompleteStep, FrameworkElement>();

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
            if (step != null && !views.TryGetValue(step, out view))
            {
                view = (FrameworkElement)Activator.CreateInstance(step.ViewType);
                views[step] = view;
            }
            if (view != null)
            {
                // The view models hand their grids new tables after Back, so the view reads its
                // view model afresh.
                view.DataContext = null;
                view.DataContext = step.ViewModel;
            }
            stepHost.Content = view;
        }
    }
}
