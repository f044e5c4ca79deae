// Stands in for Brimeto.Ssi.Interfaces.Joystick (Brimeto sensor SDK): joystick turns and states.
namespace Brimeto.Ssi.Interfaces.Joystick
{
    public enum JoystickTurnType
    {
        PresetDirection,
        VariableDirection,
    }

    public enum TurningState
    {
        Stopped,
        Starting,
        Turning,
        Stopping,
    }

    public partial interface IJoystickTurn
    {
        JoystickTurnType Type { get; }
    }

    public partial interface IJoystickTurnVariableDirection : IJoystickTurn
    {
        double HorizontalSpeed { get; }
        double VerticalSpeed { get; }
    }

    public partial interface IJoystickTurnPresetDirection : IJoystickTurn
    {
        double Preset { get; }
        double Speed { get; }
    }

    /// <summary>A turn at set speeds (rad per tick); the constructor takes the largest allowed speed (unused here).</summary>
    public partial class JoystickTurnVariableDirection : IJoystickTurnVariableDirection
    {
        public JoystickTurnVariableDirection(double maximumSpeed)
        {
        }

        public JoystickTurnType Type { get { return JoystickTurnType.VariableDirection; } }
        public double HorizontalSpeed { get; set; }
        public double VerticalSpeed { get; set; }
    }

    /// <summary>A turn in a preset direction; the constructor takes the largest allowed speed (unused here).</summary>
    public partial class JoystickTurnPresetDirection : IJoystickTurnPresetDirection
    {
        public JoystickTurnPresetDirection(double maximumSpeed)
        {
        }

        public JoystickTurnType Type { get { return JoystickTurnType.PresetDirection; } }
        public double Preset { get; set; }
        public double Speed { get; set; }
    }
}
