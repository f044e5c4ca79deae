// Stands in for Brimeto.Ssi.DriverCommon.Interfaces.Power (Brimeto sensor SDK): base class of the power feature.
using System;
using Brimeto.Ssi.Interfaces.Power;

namespace Brimeto.Ssi.DriverCommon.Interfaces.Power
{
    public abstract partial class SsiPowerBase : ISsiInterface
    {
        public InterfaceType InterfaceType { get { return InterfaceType.Power; } }

        public event EventHandler<PowerSourceEventArgs> CurrentPowerSourceChanged;

        public IPowerSource CurrentPowerSource { get; protected set; }

        protected void OnCurrentPowerSourceChanged(object sender, PowerSourceEventArgs e)
        {
            CurrentPowerSourceChanged?.Invoke(sender, e);
        }
    }
}
