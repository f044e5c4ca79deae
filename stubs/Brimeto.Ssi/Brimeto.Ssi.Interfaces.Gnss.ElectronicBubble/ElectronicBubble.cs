// Stands in for Brimeto.Ssi.Interfaces.Gnss.ElectronicBubble (Brimeto sensor SDK): bubble tilt values, states, events.
using System;

namespace Brimeto.Ssi.Interfaces.Gnss.ElectronicBubble
{
    public enum ElectronicBubbleState
    {
        Calibrated,
        StoringCalibration,
    }

    public enum TiltRate
    {
        Default,
    }

    public partial class TiltValues
    {
        public double X { get; set; }
        public double Y { get; set; }
    }

    public partial class TiltValuesChangedEventArgs : EventArgs
    {
        public TiltValuesChangedEventArgs(TiltValues tiltValues)
        {
            TiltValues = tiltValues;
        }

        public TiltValues TiltValues { get; private set; }
    }

    public partial class ElectronicBubbleStateChangedEventArgs : EventArgs
    {
        public ElectronicBubbleStateChangedEventArgs(ElectronicBubbleState electronicBubbleState)
        {
            ElectronicBubbleState = electronicBubbleState;
        }

        public ElectronicBubbleState ElectronicBubbleState { get; private set; }
    }

    /// <summary>When the bubble was calibrated and how long (minutes) a calibration may be used.</summary>
    public partial class CalibrationAgeInformation
    {
        public CalibrationAgeInformation(DateTime calibrationTime, int calibrationAgeLimit)
        {
            CalibrationTime = calibrationTime;
            CalibrationAgeLimit = calibrationAgeLimit;
        }

        public DateTime CalibrationTime { get; private set; }

        public int CalibrationAgeLimit { get; private set; }
    }
}
