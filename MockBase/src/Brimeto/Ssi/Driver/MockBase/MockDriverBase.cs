using Brimeto.Ssi.DriverCommon;

namespace Brimeto.Ssi.Driver.MockBase
{
    /// <summary>
    /// Base of the mock drivers.
    /// </summary>
    public abstract class MockDriverBase : DriverBase
    {
        protected MockDriverBase(IApplicationLicense license)
            : base(license)
        {
        }
    }
}
