/*
 * Base for formats whose license check has one extra rule: when the bit is 55480, any enabled
 * advanced format also grants the license. IgesFileFormat, InventorFileFormat and
 * SolidWorksFileFormat use 55480 for both bits, so each is licensed by either route.
 */
using Selmevex.Core.Framework.Factory;
using Selmevex.Core.Framework.Formats;
using Selmevex.Core.Framework.Licensing;
using Selmevex.Core.Framework.Preferences;

namespace Selmevex.Core.Component.Cad.Implementation.Formats
{
    [NoAutoLoad]
    public abstract class InteropFormat : CadFileFormat
    {
        public override bool ReadLicensed
        {
            get
            {
                // Read and write apply the same rule; any other bit value needs only its own bit.
                if (ReadBit == 55480) return Framework.Licensing.CoreLicenseManager.AreBitsEnabled(ReadBit) || Framework.Licensing.CoreLicenseManager.AreAnyAdvancedFormatsEnabled();
                return Framework.Licensing.CoreLicenseManager.AreBitsEnabled(ReadBit);
            }
        }

        public override bool WriteLicensed
        {
            get
            {
                if (WriteBit == 55480) return Framework.Licensing.CoreLicenseManager.AreBitsEnabled(WriteBit) || Framework.Licensing.CoreLicenseManager.AreAnyAdvancedFormatsEnabled();
                return Framework.Licensing.CoreLicenseManager.AreBitsEnabled(WriteBit);
            }
        }
    }
}
