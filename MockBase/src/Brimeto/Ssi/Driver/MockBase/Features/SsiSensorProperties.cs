/*
 * Exposes four fixed identification properties of the mock sensor: model, serial number, firmware
 * and name.
 */
namespace Brimeto.Ssi.Driver.MockBase.Features
{
   using System.Collections.Generic;

   using Brimeto.Ssi.DriverCommon.Interfaces.SensorProperties;
   using Brimeto.Ssi.Interfaces.SensorProperties;

   public class SsiSensorProperties : SsiSensorPropertiesBase
   {
      private readonly MockSensorBase sensorBase;

      public SsiSensorProperties(MockSensorBase sensor)
      {
         this.sensorBase = sensor;
      }

      protected override IEnumerable<ISensorProperty> Properties
      {
         get
         {
            // Because this getter is an iterator, the error check runs only when enumeration
            // begins, not when the property itself is read. Each enumeration then yields new
            // property objects.
            this.sensorBase.ThrowSensorErrors(true);

            yield return
                new SensorModelProperty
                {
                   Value = "001"
                };
            yield return
                new SensorSerialNumberProperty
                {
                   Value = "0815"
                };
            yield return
                new SensorFirmwareProperty
                {
                   Value = "4711"
                };
            yield return
                new SensorNameProperty
                {
                   Value = "Mock"
                };
         }
      }
   }
}
