using System;
using Calranex.Integration.UI.Common.ViewModel;

namespace Calranex.Integration.UI.Common
{
    /// <summary>
    /// One page of a wizard: its view model and the type of the view that shows it.
    /// </summary>
    public class CompleteStep
    {
        public WizardControlViewModelBase ViewModel { get; set; }

        public Type ViewType { get; set; }
    }
}
