/*
 * Drives MainViewModel through its commands and checks what it exposes. After each navigation step
 * exactly one screen must be visible, and each Back command returns to the screen it was opened
 * from. Exit must set ExpectedExit and raise LicenseWindowEvent with false. Sending an activation
 * request must produce a mail, read back from mapi-outbox.txt in the current directory, that holds
 * the recipient, subject, customer, key and this machine's code.
 */
using System.IO;
using EvmeFen.License.Common;
using EvmeFen.License.UI.ViewModel;
using Xunit;

namespace EvmeFen.License.Tests
{
    public class MainViewModelTests
    {
        [Fact]
        public void EachButtonShowsItsScreenAndBackReturnsWhereItCameFrom()
        {
            MainViewModel viewModel = new MainViewModel();
            // A new model starts on the main screen.
            AssertScreen(viewModel, MainViewModel.Screens.MainScreen);

            viewModel.ShowRegisterScreenCommand.Execute(null);
            AssertScreen(viewModel, MainViewModel.Screens.RegisterChoiceScreen);
            viewModel.ShowLicenseKeyScreenCommand.Execute(null);
            AssertScreen(viewModel, MainViewModel.Screens.LicenseKeyScreen);
            // Both sub-screens are opened from the register choice screen, so each Back command
            // must return there rather than to the main screen.
            viewModel.LicenseKeyBackCommand.Execute(null);
            AssertScreen(viewModel, MainViewModel.Screens.RegisterChoiceScreen);
            viewModel.ShowLoadLicenseScreenCommand.Execute(null);
            AssertScreen(viewModel, MainViewModel.Screens.LoadLicenseFileScreen);
            viewModel.LoadLicenseBackCommand.Execute(null);
            AssertScreen(viewModel, MainViewModel.Screens.RegisterChoiceScreen);
            viewModel.RegisterBackCommand.Execute(null);
            AssertScreen(viewModel, MainViewModel.Screens.MainScreen);
        }

        [Fact]
        public void ExitEndsTheProgram()
        {
            MainViewModel viewModel = new MainViewModel();
            bool? raised = null;
            // Because raised starts as null, Assert.False below fails both when the event never
            // fires and when it fires with true.
            viewModel.LicenseWindowEvent += closeOnly => raised = closeOnly;

            viewModel.ExitCommand.Execute(null);

            Assert.True(viewModel.ExpectedExit);
            Assert.False(raised);
        }

        [Fact]
        public void SendActivationRequestHandsTheRequestToTheMailProgram()
        {
            string outbox = Path.Combine(Directory.GetCurrentDirectory(), "mapi-outbox.txt");
            // The file is deleted first so that one left by an earlier run cannot satisfy the
            // asserts; File.Delete does not throw when the file is absent.
            File.Delete(outbox);
            MainViewModel viewModel = new MainViewModel();
            // Both values are set before the command runs because the mail text must contain them.
            viewModel.LicenseKey = "TCL-1234-5678";
            viewModel.CustomerName = "Jane Doe";

            viewModel.SendActivationRequestCommand.Execute(null);

            string mail = File.ReadAllText(outbox);
            Assert.Contains("Recipient: SMTP:registrations@licensing.example", mail);
            Assert.Contains("Subject: Registration Request", mail);
            Assert.Contains("Customer    : Jane Doe", mail);
            Assert.Contains("License Key : TCL-1234-5678", mail);
            // The expected code is this machine's WMI serial, the same value ValidateLicenseFile
            // compares a license's MachineCode against.
            Assert.Contains("Machine Code: " + HardwareID.GetWindowSerialFromManagement(), mail);
        }

        /// <summary>
        /// All four flags are checked, so a screen left visible after navigation fails as well as a
        /// missing one.
        /// </summary>
        private static void AssertScreen(MainViewModel viewModel, MainViewModel.Screens screen)
        {
            Assert.Equal(screen == MainViewModel.Screens.MainScreen, viewModel.MainScreenVisible);
            Assert.Equal(screen == MainViewModel.Screens.RegisterChoiceScreen, viewModel.RegisterChoiceScreenVisible);
            Assert.Equal(screen == MainViewModel.Screens.LicenseKeyScreen, viewModel.LicenseKeyScreenVisible);
            Assert.Equal(screen == MainViewModel.Screens.LoadLicenseFileScreen, viewModel.LoadLicenseFileScreenVisible);
        }
    }
}
