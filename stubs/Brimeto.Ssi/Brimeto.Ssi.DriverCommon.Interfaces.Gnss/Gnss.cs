// Stands in for Brimeto.Ssi.DriverCommon.Interfaces.Gnss (Brimeto sensor SDK): base classes of the option code,
// RTX QuickStart and electronic bubble features.
using System;
using Brimeto.Ssi.Interfaces;
using Brimeto.Ssi.Interfaces.Gnss;
using Brimeto.Ssi.Interfaces.Gnss.ElectronicBubble;
using Brimeto.Ssi.Interfaces.Gnss.RtxQuickStart;

namespace Brimeto.Ssi.DriverCommon.Interfaces.Gnss
{
    public abstract partial class SsiOptionCodeBase : ISsiInterface
    {
        public InterfaceType InterfaceType { get { return InterfaceType.OptionCode; } }

        public abstract void InstallOptionCode(string code);
    }

    public abstract partial class SsiRtxQuickStartBetaBase : ISsiInterface
    {
        public InterfaceType InterfaceType { get { return InterfaceType.RtxQuickStart; } }

        public RtxInitializationState CurrentState { get; protected set; }

        public abstract void InitRtxReferencePosition(Coordinates coordinates);

        public abstract void CompleteInitialization();

        public abstract void CancelInitRtxReferencePosition();
    }

    /// <summary>Electronic bubble feature: tilt values reach the caller through TiltValuesChanged.</summary>
    public abstract partial class SsiElectronicBubbleBetaBase : ISsiInterface
    {
        protected SsiElectronicBubbleBetaBase(ElectronicBubbleState electronicBubbleState)
        {
            ElectronicBubbleState = electronicBubbleState;
        }

        public InterfaceType InterfaceType { get { return InterfaceType.ElectronicBubble; } }

        public event EventHandler<TiltValuesChangedEventArgs> TiltValuesChanged;

        public event EventHandler<ElectronicBubbleStateChangedEventArgs> ElectronicBubbleStateChanged;

        public ElectronicBubbleState ElectronicBubbleState { get; private set; }

        public StreamingState StreamingState { get; protected set; }

        public abstract TiltValues GetTiltValues();

        public abstract void StartStreamingTiltValues(TiltRate tiltRate);

        public abstract void SetCalibrationAgeLimit(int calibrationAgeLimit);

        public abstract CalibrationAgeInformation GetCalibrationAgeInformation();

        protected void OnTiltValuesChanged(TiltValues tiltValues)
        {
            TiltValuesChanged?.Invoke(this, new TiltValuesChangedEventArgs(tiltValues));
        }

        protected void OnElectronicBubbleStateChanged(ElectronicBubbleState electronicBubbleState)
        {
            ElectronicBubbleState = electronicBubbleState;
            ElectronicBubbleStateChanged?.Invoke(this, new ElectronicBubbleStateChangedEventArgs(electronicBubbleState));
        }
    }
}
