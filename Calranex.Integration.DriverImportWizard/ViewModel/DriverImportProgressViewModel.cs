using System;
using System.ComponentModel;
using System.Windows;

using Calranex.Integration.UI.Common.ViewModel;
using Calranex.Integration.UI.Common.Command;
using Calranex.Integration.UI.Common.View;
using Calranex.Integration.Common;
using Calranex.Integration.Types;
using Calranex.Integration.ConfigurationManager;

namespace Calranex.Integration.DriverImportWizard.ViewModel
{
    /// <summary>
    /// Last wizard page. It shows import progress and blocks both Next and Back, so the user can
    /// leave it only by closing the wizard.
    /// </summary>
    class DriverImportProgressViewModel:WizardControlViewModelBase 
    {
        
        #region Properties
        
        public override string DisplayName
        {
            get
            {
                return "Progress";
            }
        }

        /// <summary>
        /// Gets or sets the ProgressBar current value
        /// </summary>
        public int ProgressBarCurrentValue { get; set; }

        /// <summary>
        /// Gets or sets the ImportStatusMessage
        /// </summary>
        public string ImportStatusMessage { get; set; }

        /// <summary>
        /// Gets or sets the ImportProgress
        /// </summary>
        public string ImportProgress { get; set; }

        
        #endregion

        /// <summary>
        /// Overriding method to check validation for forward button
        /// </summary>
        /// <returns></returns>
        public override bool IsValidToMoveNext()
        {
            return false;
        }

        /// <summary>
        /// Overriding method to disable back button
        /// </summary>
        /// <returns></returns>
        public override bool IsValidToMoveBack()
        {
            return false;
        }

        /// <summary>
        /// Raise property change notifications to notify that the properties of the view model have changed
        /// </summary>
        public void UpdateSource()
        {
            // These auto-properties raise no notification on their own. Callers set the values and
            // then call this method to push all three to the view at once.
            OnPropertyChanged("ProgressBarCurrentValue");
            OnPropertyChanged("ImportStatusMessage");
            OnPropertyChanged("ImportProgress");
        }
    }
}
