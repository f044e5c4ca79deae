/*
 * Simulates a joystick that supports preset-direction and variable-direction turns and passes
 * their speeds to the sensor's simulator. CreateTurn builds a turn object for a supported type.
 * StartJoystick and StopJoystick first check the turn and call the sensor's error check, then set
 * TurningState before and after the simulator call. If that call throws, they roll TurningState
 * back, so it only advances when the simulator accepts the command.
 */
namespace Brimeto.Ssi.Driver.MockBase.Features
{
   using System;
   using System.Collections.Generic;

   using Brimeto.Ssi.DriverCommon.Interfaces.Joystick;
   using Brimeto.Ssi.Interfaces.Joystick;

   public class SsiJoystick : SsiJoystickBase
   {
      private readonly MockSensorBase sensorBase;

      public SsiJoystick(MockSensorBase sensor)
      {
         this.sensorBase = sensor;
      }

      public override IEnumerable<JoystickTurnType> ListSupportedTurnTypes()
      {
         yield return JoystickTurnType.PresetDirection;
         yield return JoystickTurnType.VariableDirection;
      }

      /// <summary>
      /// Each turn is created with the argument 1.
      /// </summary>
      public override IJoystickTurn CreateTurn(JoystickTurnType turnType)
      {
         if (!this.IsSupported(turnType))
         {
            throw new ArgumentException("Unsupported turn type. Use ListSupportedTurnTypes() to get supported types.", "Turn type");
         }

         if (turnType == JoystickTurnType.PresetDirection)
         {
            return new JoystickTurnPresetDirection(1);
         }
         if (turnType == JoystickTurnType.VariableDirection)
         {
            return new JoystickTurnVariableDirection(1);
         }

         // Raised only if a type passes IsSupported but matches neither case above.
         throw new ArgumentOutOfRangeException(turnType.ToString());
      }

      public override void StartJoystick(IJoystickTurn turn)
      {
         // Check turn type
         if (turn == null)
         {
            throw new ArgumentNullException("turn");
         }

         if (!this.IsSupported(turn.Type))
         {
            throw new ArgumentException("Given joystick turn is not supported.", "turn");
         }

         // Check sensor states
         this.sensorBase.ThrowSensorErrors();

         // Start turn
         try
         {
            // Starting is set before the simulator call so observers see the transition while it
            // runs.
            this.TurningState = TurningState.Starting;
            this.InternalStartJoystick(turn);
         }
         catch
         {
            // A failed start returns to Stopped instead of staying in Starting, and the original
            // exception is rethrown.
            this.TurningState = TurningState.Stopped;
            throw;
         }

         this.TurningState = TurningState.Turning;
      }

      public override void StopJoystick()
      {
         // Check sensor states
         this.sensorBase.ThrowSensorErrors();

         try
         {
            this.TurningState = TurningState.Stopping;
            this.sensorBase.Simulator.StopJoystick();
            this.TurningState = TurningState.Stopped;
         }
         catch
         {
            // A failed stop reports Turning, on the assumption that the simulator is still moving.
            this.TurningState = TurningState.Turning;
            throw;
         }
      }

      private void InternalStartJoystick(IJoystickTurn turn)
      {
         // A turn type with no case here does nothing, and StartJoystick still sets Turning
         // afterwards.
         switch (turn.Type)
         {
            case JoystickTurnType.VariableDirection: // variable direction
            {
               // The cast relies on the Type value matching the object's interface; a mismatch
               // throws InvalidCastException, which makes StartJoystick roll back to Stopped.
               var directionTurn = (IJoystickTurnVariableDirection)turn;
               this.sensorBase.Simulator.StartJoystick(directionTurn.HorizontalSpeed, directionTurn.VerticalSpeed);
               break;
            }
            case JoystickTurnType.PresetDirection: // preset direction
            {
               var directionTurn = (IJoystickTurnPresetDirection)turn;
               // Speed is scaled by 100 and truncated to an int, so 0.5 becomes 50 and 0.257
               // becomes 25.
               this.sensorBase.Simulator.StartJoystick(directionTurn.Preset, (int)(directionTurn.Speed * 100));
               break;
            }
            default:
            {
               break;
            }
         }
      }
   }
}
