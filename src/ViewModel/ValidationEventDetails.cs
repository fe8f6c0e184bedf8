/*
 * Declares an internal class whose only member is an empty parameterless constructor.
 */
namespace EvmeFen.License.UI.ViewModel
{
    class ValidationEventDetails
    {
        public ValidationEventDetails()
        {

        }
    }
}
