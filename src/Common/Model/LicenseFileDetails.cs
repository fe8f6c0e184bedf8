/*
 * Carries one license check's outcome: IsValid defaults to false and Message to null until the
 * checker sets them.
 */
namespace EvmeFen.License.Common.Model
{
    public class LicenseFileDetails
    {
        private bool _isValid;
        private string _message;

        public bool IsValid
        {
            get { return this._isValid; }
            set { this._isValid = value; }
        }

        public string Message
        {
            get { return this._message; }
            set { this._message = value; }
        }
    }
}
