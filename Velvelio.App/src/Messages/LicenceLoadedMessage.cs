/*
 * Message announcing that a licence was loaded, carrying that licence.
 */
using Velvelio.Licencing;

namespace Velvelio.App.Messages
{
    public class LicenceLoadedMessage
    {
        public LicenceLoadedMessage(VelvelioLicence licence)
        {
            Licence = licence;
        }

        public VelvelioLicence Licence { get; }
    }
}
