/*
 * Simulates a servo that turns a mock sensor to given angles. TurnTo(parameter) wraps the
 * parameter in TurnToSettings and hands off to the settings overload, which does the work: it
 * checks for sensor errors, marks the state Busy, waits, checks for a cancel, sends the angles to
 * the sensor's simulator, waits again and then sets the state back to Ready. CancelTurnTo and
 * TurnTo share one flag. Angle is the only parameter type, and no turn-to features are supported.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimeto.Ssi.Driver.MockBase.Utils;
using Brimeto.Ssi.DriverCommon.Interfaces.Servo;
using Brimeto.Ssi.Interfaces.Sensor;
using Brimeto.Ssi.Interfaces.Servo;

namespace Brimeto.Ssi.Driver.MockBase.Features
{
    /// <summary>
    /// Class representing a mock implementation of the <see cref="ISsiServo" /> feature.
    /// </summary>
    public class SsiServo : SsiServoBase
    {
        private readonly MockSensorBase sensor;
        /// <summary>
        /// Set by CancelTurnTo and read by TurnTo, which clears it on entry, so a cancel made
        /// before a turn starts is dropped.
        /// </summary>
        private bool cancellationRequested = false;

        /// <summary>
        /// Instantiates a new instance of the <see cref="SsiServo" /> class.
        /// </summary>
        public SsiServo(MockSensorBase sensor)
        {
            this.sensor = sensor;
        }

        /// <inheritdoc />
        public override ITurnToFeature CreateTurnToFeature(TurnToFeatureType turnToFeatureType)
        {
            // Always throws, which matches ListSupportedTurnToFeatureTypes returning no types.
            throw new ArgumentException("Turn to feature type is not supported.", nameof(turnToFeatureType));

        }

        /// <inheritdoc />
        public override void TurnTo(ITurnToParameter parameter)
        {
            if (parameter == null)
            {
                throw new ArgumentNullException(nameof(parameter));
            }

            TurnTo(new TurnToSettings(parameter));
        }

        /// <inheritdoc />
        public override void TurnTo(TurnToSettings turnToSettings)
        {
            ITurnToParameterAngle parameterAngle;

            // Cleared before the null check, so even a call that then throws drops a pending
            // cancel.
            this.cancellationRequested = false;

            if (turnToSettings == null)
            {
                throw new ArgumentNullException(@"Turn to settings.");
            }

            // Runs before the try block, so a sensor error leaves TurnToState unchanged instead of
            // passing through Busy.
            this.sensor.ThrowSensorErrors();

            try
            {
                TurnToState = TurnToState.Busy;

                // Wait
                MockSimulatorBase.WaitTimeOut(500);

                // Checked only once, after the first wait; a cancel during the simulator call or
                // the second wait does not stop the turn.
                if (this.cancellationRequested)
                {
                    throw new OperationCanceledException(LocalizedMessageStrings.OP_CANCELED);
                }

                // The only supported parameter is the "angle"
                parameterAngle = turnToSettings.Parameter as ITurnToParameterAngle;

                if (parameterAngle != null)
                {
                    this.sensor.Simulator.TurnTo(parameterAngle.Angles);
                }
                else
                {
                    // Thrown inside the try block, so the finally block still sets the state back
                    // to Ready.
                    throw new ArgumentException("Unsupported ITurnToParameter.", nameof(turnToSettings));
                }

                // Wait
                MockSimulatorBase.WaitTimeOut(200);
            }
            finally
            {
                // Sets Ready after success, cancellation and unsupported parameters alike.
                TurnToState = TurnToState.Ready;
            }
        }

        /// <inheritdoc />
        public override void CancelTurnTo()
        {
            // Throw sensor errors if any
            this.sensor.ThrowSensorErrors(true);
            // Set only after the sensor error check passes; if that check throws, no cancel is
            // recorded.
            this.cancellationRequested = true;
        }

        /// <inheritdoc />
        public override IEnumerable<TurnToParameterType> ListSupportedTurnToParameterTypes()
        {
            // The single type listed here is the one CreateTurnToParameter accepts.
            yield return TurnToParameterType.Angle;
        }

        /// <inheritdoc />
        public override IEnumerable<TurnToFeatureType> ListSupportedTurnToFeatureTypes(TurnToParameterType turnToParameterType)
        {
            return Enumerable.Empty<TurnToFeatureType>();
        }

        /// <inheritdoc />
        public override ITurnToParameter CreateTurnToParameter(TurnToParameterType turnToParameterType)
        {
            // Any type other than Angle throws. For Angle, each argument is degrees times 2π/360:
            // 0° gives 0, 360° gives 2π and 180° gives π, followed by a literal 2π.
            if (turnToParameterType != TurnToParameterType.Angle)
            {
                throw new ArgumentException("Unsupported turn to parameter.", "turn to parameter type");
            }

            // Angle tolerances are hard-coded as doubles.
            return new TurnToParameterAngle(
                     (180 * 0) * ((Math.PI * 2) / 360),
                     (180 * 2) * ((Math.PI * 2) / 360),
                     (180 * 1) * ((Math.PI * 2) / 360), Math.PI * 2);
        }
    }
}
