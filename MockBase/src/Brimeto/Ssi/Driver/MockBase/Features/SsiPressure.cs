/*
 * Produces a mock pressure reading after running the sensor's error check.
 */
namespace Brimeto.Ssi.Driver.MockBase.Features
{
   using System;

   using Brimeto.Ssi.DriverCommon.Interfaces;

   public class SsiPressure : SsiPressureBase
   {
      private readonly MockSensorBase sensor;

      public SsiPressure(MockSensorBase sensor)
      {
         this.sensor = sensor;
      }

      public override double GetPressure()
      {
         this.sensor.ThrowSensorErrors(true);
         // NextDouble in [0,1) maps to [950,1050); for example, 0.25 gives 975.
         return (new Random().NextDouble() - 0.5) * 100 + 1000;
      }
   }
}
