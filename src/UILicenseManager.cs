/*
 * Checks a license file at startup and, if the file is missing, fails to verify or is reported
 * invalid, shows the license window as a modal dialog. Run stores the application name,
 * ValidateLicense turns the file into a VerifyResult, and ShowLicenseScreen builds the window with
 * a new MainViewModel as its DataContext. The view model reports back through LicenseWindowEvent.
 * True closes the window and lets Run return to its caller. False ends the process.
 */
using System;
using System.Windows;

using System.IO;
using EvmeFen.License.Common.Mapi;
using EvmeFen.License.Common;
using EvmeFen.License.Common.Model;
using EvmeFen.License.UI.Model;
using EvmeFen.License.Client;
using EvmeFen.License.UI.ViewModel;

namespace EvmeFen.License.UI
{
    public class UILicenseManager
    {

        private Main _LicenseView;
        private EvmeFen.License.UI.ViewModel.MainViewModel _LicenseViewModel;
        private string _applicationFolderName;
        private string _applicationName;
        public string ApplicationFolderName
        {
            get
            {
                return this._applicationFolderName;
            }
            set
            {
                this._applicationFolderName = value;
            }
        }

        public string ApplicationName
        {
            get
            {
                return this._applicationName;
            }
            set
            {
                this._applicationName = value;
            }
        }


        /// <summary>
        /// Returns normally when the license is valid or after the dialog is closed with
        /// continueRunning true. The false path never returns, because the process exits.
        /// </summary>
        public void Run(string licenseFilePath, string applicationName )
        {
            this.ApplicationName = applicationName;

            if (!this.ValidateLicense(licenseFilePath).IsValid)
            {
                this.ShowLicenseScreen();
            }
        }


        private void ShowLicenseScreen()
        {
            this._LicenseView = new Main();
            this._LicenseViewModel = new EvmeFen.License.UI.ViewModel.MainViewModel();

            this._LicenseView.DataContext = this._LicenseViewModel;

            this._LicenseViewModel.LicenseWindowEvent += _LicenseViewModel_LicenseWindowEvent;
            // Set after construction because the MainViewModel constructor assigns its own default
            // name. This name then feeds the install folder and the activation mail.
            this._LicenseViewModel.ApplicationName = this.ApplicationName;

            this._LicenseView.WindowStyle = WindowStyle.None;

            // ShowDialog blocks Run until the window closes, so the caller's startup code resumes
            // only after a close with continueRunning true.
            this._LicenseView.ShowDialog();
           
        }

        void _LicenseViewModel_LicenseWindowEvent(bool continueRunning)
        {

            if (continueRunning)
            {
                this._LicenseView.Close();
            }
            else
            {
                // Exit code 0 ends the whole process at once, including the code waiting on
                // ShowDialog.
                Environment.Exit(0);
            }
        }

        /// <summary>
        /// A missing file yields "License File not found". An exception from constructing or
        /// running the verifier yields "License File is corrupt". Otherwise the verifier's own
        /// IsValid and Message are copied through. File.ReadAllText sits outside the try, so a read
        /// failure propagates to the caller.
        /// </summary>
        private VerifyResult ValidateLicense(string licenseFilePath)
        {
            VerifyResult result = new VerifyResult();

            LicenseFileDetails licenseDetails = new LicenseFileDetails();
            if (File.Exists(licenseFilePath))
            {
                string licenseFileText = File.ReadAllText(licenseFilePath);

                // Verify the license
                try
                {
                    ValidateLicenseFile licenserVerification = new ValidateLicenseFile(licenseFileText);
                    licenseDetails = licenserVerification.Verify();
                }
                catch
                {
                    result.Message = "License File is corrupt";
                    result.IsValid = false;
                    return result;
                }
            }
            else
            {
                result.IsValid = false;
                result.Message = "License File not found";
                return result;
            }

            result.IsValid = licenseDetails.IsValid;
            result.Message = licenseDetails.Message;

            return result;
        }
    }
}
