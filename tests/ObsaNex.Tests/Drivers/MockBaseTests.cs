/*
 * Checks that a sensor built on MockSensorBase, with a simulator that adds nothing to
 * MockSimulatorBase, still gets the generic instrument interfaces: servo turn-to, joystick, tilt
 * streaming, compensator, temperature, pressure and PPM values. The one test connects with no
 * parameters and sets the simulator timer. It then drives each interface and reads the results
 * back through the simulator's IdleAngles, which both the servo and the joystick move.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Brimeto.Ssi.Connection;
using Brimeto.Ssi.Driver.MockBase;
using Brimeto.Ssi.DriverCommon.Interfaces;
using Brimeto.Ssi.DriverCommon.Interfaces.Joystick;
using Brimeto.Ssi.DriverCommon.Interfaces.Servo;
using Brimeto.Ssi.DriverCommon.Interfaces.Tilt;
using Brimeto.Ssi.Interfaces;
using Brimeto.Ssi.Interfaces.Joystick;
using Brimeto.Ssi.Interfaces.Measurement;
using Brimeto.Ssi.Interfaces.Servo;
using Brimeto.Ssi.Interfaces.Tilt;
using Xunit;
using static ObsaNex.Tests.Drivers.SsiHostHelper;

namespace ObsaNex.Tests.Drivers
{
    /// <summary>The generic instrument features of MockBase on a sensor built on MockSensorBase with its own features.</summary>
    public class MockBaseTests
    {
        /// <summary>
        /// Has no members, so every behaviour the test sees comes from MockSimulatorBase itself.
        /// </summary>
        class InstrumentSimulator : MockSimulatorBase
        {
        }

        class Instrument : MockSensorBase
        {
            /// <summary>
            /// Passes null as the first base argument and the simulator as the second; the test
            /// reaches that simulator through Simulator.
            /// </summary>
            public Instrument() : base(null, new InstrumentSimulator())
            {
            }
        }

        [Fact]
        public void G7_TurnToJoystickTiltAndReadingsOfAMockInstrument()
        {
            using (var sensor = new Instrument())
            {
                sensor.Connect(new ConnectionSettings(new IConnectionParameter[0]));
                // The timer is set before the steps that depend on the simulator's ticks: joystick
                // movement and tilt events.
                sensor.Simulator.SetInstrumentTimer(50);
                // All nine interfaces come from the base classes alone.
                Assert.Equal(9, sensor.ListSupportedInterfaceTypes().Count());

                var servo = sensor.GetInterface<SsiServoBase>();
                var parameter = (TurnToParameterAngle)servo.CreateTurnToParameter(TurnToParameterType.Angle);
                var start = sensor.Simulator.IdleAngles;
                // The target is offset from the current idle angles, +0.3 horizontally and −0.2
                // vertically, so it differs from wherever the simulator starts.
                parameter.Angles = new SphericalAngles(start.HorizontalAngle + 0.3, start.VerticalAngle - 0.2);
                servo.TurnTo(parameter);
                // TurnTo has finished by the time it returns: the state is Ready and the idle
                // angles already match the target to three decimals.
                Assert.Equal(TurnToState.Ready, servo.TurnToState);
                Assert.Equal(start.HorizontalAngle + 0.3, sensor.Simulator.IdleAngles.HorizontalAngle, 3);
                Assert.Equal(start.VerticalAngle - 0.2, sensor.Simulator.IdleAngles.VerticalAngle, 3);

                var joystick = sensor.GetInterface<SsiJoystickBase>();
                var turn = (JoystickTurnVariableDirection)joystick.CreateTurn(JoystickTurnType.VariableDirection);
                // Only HorizontalSpeed is set, so only the horizontal angle is expected to change.
                turn.HorizontalSpeed = 0.01;
                double before = sensor.Simulator.IdleAngles.HorizontalAngle;
                joystick.StartJoystick(turn);
                Assert.Equal(TurningState.Turning, joystick.TurningState);
                Thread.Sleep(400);
                joystick.StopJoystick();
                Assert.Equal(TurningState.Stopped, joystick.TurningState);
                // Over about 400 ms of turning at speed 0.01, the horizontal angle must grow by at
                // least 0.019.
                Assert.True(sensor.Simulator.IdleAngles.HorizontalAngle - before >= 0.019);

                var tilt = sensor.GetInterface<SsiTiltBase>();
                Assert.Equal(TiltState.Enabled, tilt.GetTilt().State);
                var tilts = new List<LevelTilt>();
                tilt.TiltChanged += (s, e) => { lock (tilts) tilts.Add(e.Tilt); };
                tilt.StartStreamingTiltValues();
                // The handler is attached before streaming starts, so the first tilt event cannot
                // be missed.
                Assert.True(WaitFor(() => Count(tilts) >= 1, 1500));
                tilt.StopStreamingTiltValues();
                Assert.Equal(StreamingState.Stopped, tilt.StreamingState);
                int stopped = Count(tilts);
                Thread.Sleep(300);
                // The count taken right after stopping must still hold 300 ms later, so no tilt
                // event is delivered once StopStreamingTiltValues returns.
                Assert.Equal(stopped, Count(tilts));

                var compensator = sensor.GetInterface<SsiTiltCompensatorBase>();
                compensator.EnableCompensator();
                Assert.True(compensator.IsCompensatorEnabled);
                // Temperature and pressure only have to fall within a band, while the PPM values
                // below are exact constants.
                Assert.InRange(sensor.GetInterface<SsiTemperatureBase>().GetTemperature(), 19, 21);
                Assert.InRange(sensor.GetInterface<SsiPressureBase>().GetPressure(), 950, 1050);
                var ppm = sensor.GetInterface<SsiPpmCorrectionParameterBase>();
                Assert.Equal(80.123, ppm.CarrierWaveLength);
                Assert.Equal(270.1, ppm.RefractiveIndex);
            }
        }
    }
}
