// Stands in for Brimeto.Ssi.DriverCommon.Interfaces.Joystick (Brimeto sensor SDK): base class of the joystick feature.
using System.Collections.Generic;
using System.Linq;
using Brimeto.Ssi.Interfaces.Joystick;

namespace Brimeto.Ssi.DriverCommon.Interfaces.Joystick
{
    public abstract partial class SsiJoystickBase : ISsiInterface
    {
        public InterfaceType InterfaceType { get { return InterfaceType.Joystick; } }

        public TurningState TurningState { get; protected set; }

        public abstract IEnumerable<JoystickTurnType> ListSupportedTurnTypes();

        public abstract IJoystickTurn CreateTurn(JoystickTurnType turnType);

        public abstract void StartJoystick(IJoystickTurn turn);

        public abstract void StopJoystick();

        protected bool IsSupported(JoystickTurnType turnType)
        {
            return ListSupportedTurnTypes().Contains(turnType);
        }
    }
}
