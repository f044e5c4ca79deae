// Stands in for Brimeto.Ssi.Interfaces.Power (Brimeto sensor SDK): power sources and their events.
using System;

namespace Brimeto.Ssi.Interfaces.Power
{
    public enum BatteryChargingState
    {
        NotCharging,
        Charging,
    }

    public enum BatteryState
    {
        RemainingWorkTimeEnough,
        RemainingWorkTimeLimited,
        BatteryEmpty,
    }

    public enum ExternalPowerState
    {
        Connected,
    }

    public partial interface IPowerSource
    {
        string Name { get; }
    }

    /// <summary>A battery: level in percent; its state comes from GetStateInternal.</summary>
    public partial class InternalBattery : IPowerSource
    {
        private readonly BatteryState initialState;

        public InternalBattery(string name, int level, BatteryChargingState chargingState, BatteryState batteryState)
        {
            Name = name;
            Level = level;
            ChargingState = chargingState;
            initialState = batteryState;
        }

        public string Name { get; private set; }

        public int Level { get; set; }

        public BatteryChargingState ChargingState { get; set; }

        public BatteryState BatteryState { get { return GetStateInternal(); } }

        protected virtual BatteryState GetStateInternal()
        {
            return initialState;
        }
    }

    public partial class ExternalPower : IPowerSource
    {
        public ExternalPower(string name, ExternalPowerState state)
        {
            Name = name;
            State = state;
        }

        public string Name { get; private set; }

        public ExternalPowerState State { get; private set; }
    }

    public partial class PowerSourceEventArgs : EventArgs
    {
        public PowerSourceEventArgs(IPowerSource powerSource)
        {
            PowerSource = powerSource;
        }

        public IPowerSource PowerSource { get; private set; }
    }
}
