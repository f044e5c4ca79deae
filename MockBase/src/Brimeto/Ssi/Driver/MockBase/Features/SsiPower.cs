/*
 * Simulates power for a mock sensor with two internal batteries and an external charger, driven
 * entirely by the simulator's instrument timer ticks. On each tick the current battery loses one
 * level. When battery A reaches 0 the source switches to B. When B reaches 0 it switches to the
 * charger and marks both batteries as charging. While on the charger both batteries gain one level
 * per tick until A reaches 100, and then A becomes the source again.
 */
namespace Brimeto.Ssi.Driver.MockBase.Features
{
   using System;

   using Brimeto.Ssi.DriverCommon.Interfaces.Power;
   using Brimeto.Ssi.Interfaces.Power;

   /// <summary>
   /// Simulates the power supply of a mock sensor with two internal batteries and an external power connection.
   /// </summary>
   public class SsiPower : SsiPowerBase
   {
      /// <summary>
      /// Each battery starts at level 100, so A drains first, then B.
      /// </summary>
      private readonly InternalBattery batteryA = new SimulatedBattery("Internal A");
      private readonly ExternalPower powerConnection = new ExternalPower("Charger", ExternalPowerState.Connected);
      private readonly InternalBattery batteryB = new SimulatedBattery("Internal B");
      private readonly MockSensorBase sensor;
      private bool isCharging = false;

      /// <summary>
      /// Initializes a new instance of the <see cref="SsiPower" /> class with the internal battery A, the internal battery B and the power connection.
      /// The internal battery A is the current power source after initialization.
      /// </summary>
      public SsiPower(MockSensorBase sensor)
      {
         this.sensor = sensor;
         // Every power-source change and level change on this object happens in this handler.
         this.sensor.Simulator.InstrumentTimerTicks += this.HandleInstrumentTicks;
         CurrentPowerSource = this.batteryA;
      }

      private void HandleInstrumentTicks(object sender, EventArgs e)
      {
         var currentExternalPower = this.CurrentPowerSource as ExternalPower;
         if (currentExternalPower != null)
         {
            // Both batteries rise together from the levels they had when charging began, and only
            // A's level decides when charging ends.
            this.batteryA.Level++;
            this.batteryB.Level++;
            if (this.batteryA.Level == 100)
            {
               this.batteryA.ChargingState = BatteryChargingState.NotCharging;
               this.batteryB.ChargingState = BatteryChargingState.NotCharging;
               // Switching back to A here lets the battery branch below run in the same tick. For
               // example, at 99 A climbs to 100, becomes the source, is decremented back to 99,
               // and the event fires twice.
               this.CurrentPowerSource = this.batteryA;
               this.isCharging = false;
            }

            OnCurrentPowerSourceChanged(this.sensor, new PowerSourceEventArgs(this.CurrentPowerSource));
         }

         var battery = this.CurrentPowerSource as InternalBattery;
         if (battery == null)
         {
            return;
         }

         // Reaching 0 only switches the source. The newly selected source is not drained until the
         // next tick.
         if (battery.Level == 0)
         {
            if (battery == this.batteryA)
            {
               this.CurrentPowerSource = this.batteryB;
               OnCurrentPowerSourceChanged(this.sensor, new PowerSourceEventArgs(this.CurrentPowerSource));
            }
            else
            {
               this.CurrentPowerSource = this.powerConnection;
               this.batteryA.ChargingState = BatteryChargingState.Charging;
               this.batteryB.ChargingState = BatteryChargingState.Charging;
               this.isCharging = true;
               OnCurrentPowerSourceChanged(this.sensor, new PowerSourceEventArgs(this.CurrentPowerSource));
            }
         }
         else
         {
            // The event is raised on every level change, not only when the source changes.
            battery.Level--;
            OnCurrentPowerSourceChanged(this.sensor, new PowerSourceEventArgs(this.CurrentPowerSource));
         }
      }

      /// <summary>
      /// Implements a battery source.
      /// </summary>
      private class SimulatedBattery : InternalBattery
      {
         public SimulatedBattery(string name)
            : base(name, 100, BatteryChargingState.NotCharging, BatteryState.RemainingWorkTimeEnough)
         {
         }

         /// <summary>
         /// Levels below 5 report empty, 5 to 19 report limited, and 20 or more report enough. For
         /// example, 4 gives empty, 19 gives limited and 20 gives enough.
         /// </summary>
         protected override BatteryState GetStateInternal()
         {
            if (this.Level < 5)
            {
               return BatteryState.BatteryEmpty;
            }

            if (this.Level < 20)
            {
               return BatteryState.RemainingWorkTimeLimited;
            }

            return BatteryState.RemainingWorkTimeEnough;
         }
      }
   }
}
