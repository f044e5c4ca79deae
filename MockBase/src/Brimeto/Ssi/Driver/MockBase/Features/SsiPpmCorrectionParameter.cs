/*
 * Provides fixed PPM correction values for the mock sensor. Each getter runs the sensor's error
 * check with true before returning its constant, so a sensor in an error state can throw instead
 * of yielding the value.
 */
namespace Brimeto.Ssi.Driver.MockBase.Features
{
   using Brimeto.Ssi.DriverCommon.Interfaces;

   public class SsiPpmCorrectionParameter : SsiPpmCorrectionParameterBase
   {
      private MockSensorBase sensor;

      public SsiPpmCorrectionParameter(MockSensorBase sensor)
      {
         this.sensor = sensor;
      }

      public override double CarrierWaveLength
      {
         get
         {
            this.sensor.ThrowSensorErrors(true);

            return 80.123;
         }
      }

      public override double RefractiveIndex
      {
         get
         {
            this.sensor.ThrowSensorErrors(true);

            return 270.1;
         }
      }
   }
}
