using EvmeFen.License.Common.Model;

namespace EvmeFen.License.UI.Model
{
    /// <summary>
    /// The outcome of the license check at start: valid or not, and why.
    /// </summary>
    public class VerifyResult : LicenseFileDetails
    {
    }
}
