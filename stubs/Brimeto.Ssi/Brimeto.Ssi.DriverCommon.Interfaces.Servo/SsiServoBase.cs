// Stands in for Brimeto.Ssi.DriverCommon.Interfaces.Servo (Brimeto sensor SDK): base class of the servo feature.
using System.Collections.Generic;
using Brimeto.Ssi.Interfaces.Servo;

namespace Brimeto.Ssi.DriverCommon.Interfaces.Servo
{
    public abstract partial class SsiServoBase : ISsiInterface
    {
        public InterfaceType InterfaceType { get { return InterfaceType.Servo; } }

        public TurnToState TurnToState { get; protected set; }

        public abstract ITurnToFeature CreateTurnToFeature(TurnToFeatureType turnToFeatureType);

        public abstract void TurnTo(ITurnToParameter parameter);

        public abstract void TurnTo(TurnToSettings turnToSettings);

        public abstract void CancelTurnTo();

        public abstract IEnumerable<TurnToParameterType> ListSupportedTurnToParameterTypes();

        public abstract IEnumerable<TurnToFeatureType> ListSupportedTurnToFeatureTypes(TurnToParameterType turnToParameterType);

        public abstract ITurnToParameter CreateTurnToParameter(TurnToParameterType turnToParameterType);
    }
}
