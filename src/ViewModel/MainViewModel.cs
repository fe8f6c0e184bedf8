/*
 * View model behind the license window. Four boolean flags choose which of four panels is visible,
 * and bound commands move between them. The main panel leads to a register choice, and from there
 * to a license-file panel or a license-key panel; each back command returns one step. A valid
 * loaded file is written to the common application data folder, after which ExpectedExit is set
 * and LicenseWindowEvent(false) is raised, so the window's Closing handler does not cancel the
 * shutdown. The license-key path only composes an activation mail and changes no license state.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Input;
using EvmeFen.License.Common.Model;
using EvmeFen.License.Common.Mapi;
using Microsoft.Win32;
using System.IO;
using EvmeFen.License.Common;
using EvmeFen.License.Client;


namespace EvmeFen.License.UI.ViewModel
{
    public class MainViewModel : ObservableObject
    {
        /// <summary>
        /// Each value maps to one of the visibility flags below, through ActivateScreen.
        /// </summary>
        public enum Screens
        {
            MainScreen,
            RegisterChoiceScreen,
            LicenseKeyScreen,
            LoadLicenseFileScreen
        }

        #region "private members"

        private string _applicationName;
        private string _companyName;
        private bool _isBuyButtonVisible;
        private bool _expectedExit;

        private string _licenseKey;
        private string _customerName;

        private bool _mainScreenVisible;
        private bool _licenseKeyScreenVisible;
        private bool _registerChoiceScreenVisible;
        private bool _loadLicenseFileScreenVisible;

        private string _licenseFilePath;

        /// <summary>
        /// Shared by every command property getter, so after any read it holds whichever command
        /// was read last.
        /// </summary>
        private ICommand _command;

        #endregion

        #region properties

        public string ApplicationName
        {
            get { return this._applicationName; }
            set
            {
                this._applicationName = value;
                this.OnPropertyChanged("ApplicationName");
            }
        }

        public string CompanyName
        {
            get { return this._companyName; }
            set
            {
                this._companyName = value;
                this.OnPropertyChanged("CompanyName");
            }
        }

        public bool IsBuyButtonVisible
        {
            get { return this._isBuyButtonVisible; }
            set
            {
                this._isBuyButtonVisible = value;
                this.OnPropertyChanged("IsBuyButtonVisible");
            }
        }

        /// <summary>
        /// Raises no PropertyChanged, since only Main's Closing handler reads it. Once true it
        /// stays true, so every later close is allowed.
        /// </summary>
        public bool ExpectedExit
        {
            get { return this._expectedExit; }
            set
            {
                this._expectedExit = value;
            }
        }

        public string LicenseKey
        {
            get { return this._licenseKey; }
            set {
                this._licenseKey = value;
                OnPropertyChanged("LicenseKey");
            }
        }


        public string CustomerName
        {
            get { return this._customerName; }
            set
            {
                this._customerName = value;
                OnPropertyChanged("CustomerName");
            }
        }

        public bool MainScreenVisible
        {
            get{ return this._mainScreenVisible; }
            set {
                this._mainScreenVisible = value;
                OnPropertyChanged("MainScreenVisible");
            }
        }

        public bool RegisterChoiceScreenVisible
        {
            get { return this._registerChoiceScreenVisible; }
            set {
                this._registerChoiceScreenVisible = value;
                OnPropertyChanged("RegisterChoiceScreenVisible");
            }
        }
        public bool LicenseKeyScreenVisible
        {
            get { return this._licenseKeyScreenVisible; }
            set {
                this._licenseKeyScreenVisible = value;
                OnPropertyChanged("LicenseKeyScreenVisible");
            }
        }

        public bool LoadLicenseFileScreenVisible
        {
            get { return this._loadLicenseFileScreenVisible; }
            set {
                this._loadLicenseFileScreenVisible = value;
                OnPropertyChanged("LoadLicenseFileScreenVisible");
            }

        }

        public string LicenseFilePath
        {
            get { return this._licenseFilePath; }
            set {
                this._licenseFilePath = value;
                OnPropertyChanged("LicenseFilePath");
            }
        }


        #endregion

        #region "events"

        /// <summary>
        /// The argument tells the listener whether the host application should keep running. This
        /// class raises it only with false, from Exit and after a successful install.
        /// </summary>
        public event Action<bool> LicenseWindowEvent;

        #endregion


        #region constructors

        /// <summary>
        /// Sets default display names and opens on the main panel. A host may overwrite
        /// ApplicationName afterwards, as UILicenseManager does.
        /// </summary>
        public MainViewModel()
        {
            this.CompanyName = "EvmeFen";
            this.ApplicationName = "TotalControl Lite";
            this.ExpectedExit = false;

            this.ActivateScreen(Screens.MainScreen);
        }

        #endregion

        #region commands


        /// <summary>
        /// Each read builds a new DelegateCommand, so a binding keeps the instance it received
        /// rather than sharing one across reads.
        /// </summary>
        public ICommand BuyCommand
        {
            get
            {
                _command = null;

                if (_command == null)
                {
                    _command = new DelegateCommand(
                        new Predicate<object>(CanExecuteBuyCommand), new Action<object>(Buy));
                }
                return _command;
            }
        }

        public ICommand ExitCommand
        {
            get
            {
                _command = null;

                if (_command == null)
                {
                    _command = new DelegateCommand(
                        new Predicate<object>(CanExecuteExitCommand), new Action<object>(Exit));
                }
                return _command;
            }
        }

        public ICommand LoadLicenseBrowseCommand
        {
            get
            {
                _command = null;

                if (_command == null)
                {
                    _command = new DelegateCommand(
                        new Predicate<object>(CanExecuteShowLicenseKeyScreen), new Action<object>(LoadLicenseBrowse));
                }
                return _command;
            }
        }

        public ICommand ValidateLicenseFileCommand
        {
            get
            {
                _command = null;

                if (_command == null)
                {
                    _command = new DelegateCommand(
                        new Predicate<object>(CanExecuteValidateLicenseFileCommand), new Action<object>(ValidateLicenseFile));
                }
                return _command;
            }
        }

        public ICommand SendActivationRequestCommand
        {
            get
            {
                _command = null;

                if (_command == null)
                {
                    _command = new DelegateCommand(
                        new Predicate<object>(CanExecuteSendActivationRequestCommand), new Action<object>(SendActivationRequest));
                }
                return _command;
            }
        }

        public ICommand ShowRegisterScreenCommand
        {
            get
            {
                _command = null;

                if (_command == null)
                {
                    _command = new DelegateCommand(
                        new Predicate<object>(CanExecuteShowRegisterScreenCommand), new Action<object>(ShowRegisterScreen));
                }
                return _command;
            }
        }

        public ICommand ShowLoadLicenseScreenCommand
        {
            get
            {
                _command = null;

                if (_command == null)
                {
                    _command = new DelegateCommand(
                        new Predicate<object>(CanExecuteShowLoadLicenseScreenCommand), new Action<object>(ShowLoadLicenseScreen));
                }
                return _command;
            }
        }

        public ICommand ShowLicenseKeyScreenCommand
        {
            get
            {
                _command = null;

                if (_command == null)
                {
                    _command = new DelegateCommand(
                        new Predicate<object>(CanExecuteShowLicenseKeyScreen), new Action<object>(ShowLicenseKeyScreen));
                }
                return _command;
            }
        }

        public ICommand RegisterBackCommand
        {
            get
            {
                _command = null;

                if (_command == null)
                {
                    _command = new DelegateCommand(
                        new Predicate<object>(CanExecuteRegisterBackCommand), new Action<object>(RegisterScreenBack));
                }
                return _command;
            }
        }

        public ICommand LoadLicenseBackCommand
        {
            get
            {
                _command = null;

                if (_command == null)
                {
                    _command = new DelegateCommand(
                        new Predicate<object>(CanExecuteLoadLicenseBackCommand), new Action<object>(LoadLicenseScreenBack));
                }
                return _command;
            }
        }

        public ICommand LicenseKeyBackCommand
        {
            get
            {
                _command = null;

                if (_command == null)
                {
                    _command = new DelegateCommand(
                        new Predicate<object>(CanExecuteLicenseKeyBackCommand), new Action<object>(LicenseKeyScreenBack));
                }
                return _command;
            }
        }
        #endregion

        #region Can Execute Commands


        /// <summary>
        /// Every predicate here returns true, so each bound command stays enabled.
        /// </summary>
        private bool CanExecuteBuyCommand(object parameter) { return true; }

        private bool CanExecuteExitCommand(object parameter) { return true; }

        private bool CanExecuteShowRegisterScreenCommand(object parameter) { return true; }

        private bool CanExecuteShowLoadLicenseScreenCommand(object parameter) { return true; }

        private bool CanExecuteShowLicenseKeyScreen(object parameter) { return true; }

        private bool CanExecuteRegisterBackCommand(object parameter) { return true; }

        private bool CanExecuteLoadLicenseBackCommand(object parameter) { return true; }

        private bool CanExecuteLicenseKeyBackCommand(object parameter) { return true; }

        private bool CanExecuteLoadLicenseBrowseCommand(object parameter) { return true; }

        private bool CanExecuteValidateLicenseFileCommand(object parameter) { return true; }

        private bool CanExecuteSendActivationRequestCommand(object parameter) { return true; }

        #endregion

        #region private methods


        /// <summary>
        /// Clears all four flags before setting one, so exactly one panel ends up visible for any
        /// enum value. For example, LicenseKeyScreen sets all four to false, then sets
        /// LicenseKeyScreenVisible to true. Each setter raises PropertyChanged, so bindings briefly
        /// see all four false. A value outside the enum would leave every panel hidden.
        /// </summary>
        private void ActivateScreen(Screens screenToActivate)
        {
            this.MainScreenVisible = false;
            this.RegisterChoiceScreenVisible = false;
            this.LicenseKeyScreenVisible = false;
            this.LoadLicenseFileScreenVisible = false;

            switch (screenToActivate)
            {
                case Screens.MainScreen:
                    this.MainScreenVisible = true;
                    break;
                case Screens.RegisterChoiceScreen:
                    this.RegisterChoiceScreenVisible = true;
                    break;
                case Screens.LicenseKeyScreen:
                    this.LicenseKeyScreenVisible = true;
                    break;
                case Screens.LoadLicenseFileScreen:
                    this.LoadLicenseFileScreenVisible = true;
                    break;
            }
        }

        private void Buy(object parameter)
        {
        }

        /// <summary>
        /// Public because Main's Closing handler calls it. The flag is set before the event so any
        /// close that follows passes the Closing check. With no subscriber, only the flag changes,
        /// and the next close attempt goes through.
        /// </summary>
        public void Exit(object parameter)
        {
            this.ExpectedExit = true;
            if (this.LicenseWindowEvent != null)
                this.LicenseWindowEvent(false);
        }

        private void ShowRegisterScreen(object parameter)
        {
            this.ActivateScreen(Screens.RegisterChoiceScreen);
        }

        private void ShowLoadLicenseScreen(object parameter)
        {
            this.ActivateScreen(Screens.LoadLicenseFileScreen);
        }

        private void ShowLicenseKeyScreen(object parameter)
        {
            this.ActivateScreen(Screens.LicenseKeyScreen);
        }

        /// <summary>
        /// Back from the register choice goes to the main panel. The two back commands below go to
        /// the register choice.
        /// </summary>
        public void RegisterScreenBack(object parameter)
        {
            this.ActivateScreen(Screens.MainScreen);
        }

        public void LoadLicenseScreenBack(object parameter)
        {
            this.ActivateScreen(Screens.RegisterChoiceScreen);
        }

        public void LicenseKeyScreenBack(object parameter)
        {
            this.ActivateScreen(Screens.RegisterChoiceScreen);
        }

        /// <summary>
        /// Whatever FileName holds after the dialog closes becomes LicenseFilePath, and bindings
        /// see it at once. ValidateLicenseFile later ignores a path that does not exist.
        /// </summary>
        private void LoadLicenseBrowse(object parameter)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.ShowDialog();

            this.LicenseFilePath = openFileDialog.FileName;
        }


        /// <summary>
        /// A nonexistent path returns silently. A file that verifies but cannot be saved also shows
        /// nothing. Only a failed verification reports the verifier's message. Unlike
        /// UILicenseManager, this method does not catch exceptions from the verifier.
        /// </summary>
        private void ValidateLicenseFile(object parameter)
        {
            if (!File.Exists(this.LicenseFilePath))
            {
                return;
            }

            string licenseFileText = File.ReadAllText(this.LicenseFilePath);

            LicenseFileDetails licenseDetails = new LicenseFileDetails();

            // Verify the license
            ValidateLicenseFile licenserVerification = new ValidateLicenseFile(licenseFileText);
            // In the new expression above, ValidateLicenseFile names the verifier type, not this
            // method, because a type-name lookup ignores methods.
            licenseDetails = licenserVerification.Verify();


            // Check if the verification succeeded
            if (licenseDetails.IsValid)
            {
                // The message box blocks before the false signal, which under UILicenseManager
                // ends the process. That is why the text asks for a restart.
                if (SaveLicenseFileToSystem(licenseFileText, ApplicationName))
                {
                    MessageBox.Show("License file succesfully installed!" + Environment.NewLine + "Please restart this application.");

                    this.ExpectedExit = true;
                    if (this.LicenseWindowEvent != null)
                        this.LicenseWindowEvent(false);
                }
            }
            else // The license failed to verify
            {
                MessageBox.Show(licenseDetails.Message);
            }
        }

        /// <summary>
        /// Builds the path as CommonApplicationData, then a fixed subfolder, a folder named
        /// applicationName and license.lic. For applicationName "Demo" the file is
        /// ...\Demo\license.lic under the fixed subfolder. Any exception, such as missing write
        /// permission or invalid path characters, returns false instead of throwing.
        /// </summary>
        private bool SaveLicenseFileToSystem(string licenseFileText, string applicationName)
        {
            try
            {
                string licenseFilePath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) +
                    @"\EvmeFen\" + applicationName + @"\license.lic";

                // CreateDirectory creates every missing level and does nothing if the folder
                // already exists, so the write below can rely on it.
                System.IO.Directory.CreateDirectory(Path.GetDirectoryName(licenseFilePath));

                // Replaces any license.lic already at that path.
                File.WriteAllText(licenseFilePath, licenseFileText);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Builds a plain-text body with the application name, customer, license key, host name and
        /// a machine code from HardwareID. It hands the body, with a fixed subject and recipient,
        /// to the MAPI helper's SendMailPopup. A null CustomerName or LicenseKey concatenates as
        /// empty text after its label.
        /// </summary>
        private void SendActivationRequest(object parameter)
        {
            string subject = "Registration Request";

            System.Text.StringBuilder messageBody = new StringBuilder(string.Empty);
            messageBody.AppendLine(this.ApplicationName + " activation request");
            messageBody.AppendLine("");
            messageBody.AppendLine("Application : " + this.ApplicationName);
            messageBody.AppendLine("Customer    : " + this.CustomerName);
            messageBody.AppendLine("License Key : " + this.LicenseKey);
            messageBody.AppendLine("");
            messageBody.AppendLine("Hostname    : " + System.Environment.MachineName);
            messageBody.AppendLine("Machine Code: " + HardwareID.GetWindowSerialFromManagement());

            MAPI mailSender = new MAPI();
            mailSender.AddRecipientTo("registrations@licensing.example");
            mailSender.SendMailPopup(subject, messageBody.ToString());
 
        }

        #endregion
    }
}
