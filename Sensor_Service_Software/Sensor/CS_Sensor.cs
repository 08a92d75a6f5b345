/*
 * Builds a sensor's value lists from a SensorConfiguration and optional saved unit choices, then
 * reads and writes those values over a CsModbus link. The constructors call setConfiguration,
 * which clears and refills each list. The Update methods then poll each entry's selected register,
 * choosing a float or 32-bit unsigned read by whether Format contains "F" or "D".
 * GetValueUnitSettings reverses the constructor's lookup, turning each selected unit back into an
 * index for saving. The factory-mode helpers wrap a single read or write between setFactoryMode
 * and quitFactoryMode.
 */
using CsControlsLib;
using ModbusLib;
using SensorData;
using Sensor_Service_Software.KM;
using Sensor_Service_Software.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using Utilities;

namespace Sensor_Service_Software.Sensor
{
    public class CS_Sensor
    {
        private CsModbus _modbus;
        public FactoryData FactoryData { get; set; } = new FactoryData();
        public CustomerSpecificData CustomerSpecificData { get; set; } = new CustomerSpecificData();
        public List<SensorValueModel> DisplayValues { get; set; } = new List<SensorValueModel>();
        public List<SensorValueModel> ActualValues { get; set; } = new List<SensorValueModel>();
        public List<SensorValueModel> ExtendedValues { get; set; } = new List<SensorValueModel>();
        public List<SensorValueModel> RawValues { get; set; } = new List<SensorValueModel>();

        public List<String> AnalogOutputValues { get; set; } = new List<string>();
        public List<String> AlarmValues { get; set; } = new List<string>();

        public List<ValUnit> MBusValues { get; set; } = new List<ValUnit>();

        /// <summary>
        /// Leaves Modbus null and every list empty; anything that reads or writes registers needs
        /// Modbus assigned first.
        /// </summary>
        public CS_Sensor()
        {
        }

        public CS_Sensor(  CsModbus modbus,
                                    SensorConfiguration configuration,
                                    ValueUnitSetting valueUnitSetting,
                                    byte slaveId = 1, eMbWordOrder wordOrder = eMbWordOrder.ABCD)
        {
            Modbus = modbus;
            // valueUnitSetting may be null; every value then starts on the first entry of its
            // RegisterUnitList.
            setConfiguration(configuration,valueUnitSetting);
        }

        

        public CS_Sensor(   CsModbus modbus,
                                    string ipAddress, 
                                    SensorConfiguration configuration,
                                    ValueUnitSetting valueUnitSetting,
                                    ushort port = 502,
                                    byte slaveId = 1, eMbWordOrder wordOrder = eMbWordOrder.ABCD)
        {
            Modbus = modbus;
            setConfiguration(configuration,valueUnitSetting);
        }

        public CsModbus Modbus { get => _modbus; set => _modbus = value; }


        /// <summary>
        /// Each step clears and rebuilds only its own list, so calling this again replaces the
        /// earlier configuration instead of adding to it.
        /// </summary>
        private void setConfiguration(SensorConfiguration configuration,ValueUnitSetting valueUnitSetting)
        {
            setDisplaylValues(configuration,valueUnitSetting);
            setActualValues(configuration, valueUnitSetting);
            setExtenededActualValues(configuration, valueUnitSetting);
            setRawValues(configuration, valueUnitSetting);
            setAnalogOutputValues(configuration);
            setAlarmValues(configuration);
            setMbusValues(configuration);
        }

        private void setDisplaylValues(SensorConfiguration configuration, ValueUnitSetting valueUnitSetting)
        {
            DisplayValues.Clear();
            foreach (var value in configuration.DisplayValues)
            {
                // Chooses the unit entry: 0 when there is no saved setting or no entry with this
                // name, 0 for a negative saved index, otherwise the saved index. For example, a
                // saved -1 becomes 0, while a saved 5 on a three-entry list makes the list indexer
                // below throw ArgumentOutOfRangeException.
                int index=0;

                if (valueUnitSetting!=null)
                {
                    // Matches by exact Name, and List.Find returns the first match when names
                    // repeat.
                    ValueSetting valSet=valueUnitSetting.DisplayValuesSettings.Find(x => x.Name == value.Name);

                    if(valSet !=null)
                    {
                        if(valSet.UnitIndex<0)
                        {
                            index = 0;
                        }
                        else
                        {
                            index=valSet.UnitIndex;
                        }
                    }
                }

                DisplayValues.Add(new SensorValueModel()
                {
                    Name=value.Name, 
                    Format=value.Format, 
                    SelectedRegisterUnit= value.RegisterUnitList[index],
                    DisplayUnitIndexRegister= (ushort)(value.DisplayUnitIndexRegister.HasValue ? value.DisplayUnitIndexRegister.Value : 0),
                    RegisterUnitList=value.RegisterUnitList,
                    UnitList= value.UnitList
                });
            }
        }

        private void setActualValues(SensorConfiguration configuration, ValueUnitSetting valueUnitSetting)
        {
            ActualValues.Clear();
            foreach (var value in configuration.ActualValues)
            {
                int index = 0;

                if (valueUnitSetting != null)
                {
                    ValueSetting valSet = valueUnitSetting.ActualValuesSettings.Find(x => x.Name == value.Name);

                    if (valSet != null)
                    {
                        if (valSet.UnitIndex < 0)
                        {
                            index = 0;
                        }
                        else
                        {
                            index = valSet.UnitIndex;
                        }
                    }
                }

                ActualValues.Add(new SensorValueModel()
                {
                    Name = value.Name,
                    Format = value.Format,
                    SelectedRegisterUnit = value.RegisterUnitList[index],
                    RegisterUnitList = value.RegisterUnitList,
                    UnitList = value.UnitList
                });
            }
        }

        private void setExtenededActualValues(SensorConfiguration configuration, ValueUnitSetting valueUnitSetting)
        {
            ExtendedValues.Clear();
            foreach (var value in configuration.ExtendedValues)
            {
                int index = 0;

                if (valueUnitSetting != null)
                {
                    ValueSetting valSet = valueUnitSetting.ExtendedValuesSettings.Find(x => x.Name == value.Name);

                    if (valSet != null)
                    {
                        if (valSet.UnitIndex < 0)
                        {
                            index = 0;
                        }
                        else
                        {
                            index = valSet.UnitIndex;
                        }
                    }
                }

                ExtendedValues.Add(new SensorValueModel()
                {
                    Name = value.Name,
                    Format = value.Format,
                    SelectedRegisterUnit = value.RegisterUnitList[index],
                    RegisterUnitList = value.RegisterUnitList,
                    UnitList = value.UnitList
                });
            }
        }

        private void setRawValues(SensorConfiguration configuration, ValueUnitSetting valueUnitSetting)
        {
            RawValues.Clear();

            foreach (var value in configuration.RawValues)
            {
                int index=0;

                if (valueUnitSetting!=null)
                {
                    ValueSetting valSet=valueUnitSetting.ExtendedValuesSettings.Find(x => x.Name == value.Name);

                    if(valSet !=null)
                    {
                        if(valSet.UnitIndex<0)
                        {
                            index = 0;
                        }
                        else
                        {
                            index=valSet.UnitIndex;
                        }
                    }
                }

                RawValues.Add(new SensorValueModel()
                {
                    Name=value.Name,
                    Format=value.Format,
                    SelectedRegisterUnit=value.RegisterUnitList[index],
                    RegisterUnitList=value.RegisterUnitList,

                });
            }
        }

        private void setAnalogOutputValues(SensorConfiguration configuration)
        {
            AnalogOutputValues.Clear();
            // "Disabled" always sits at index 0, so configured analog outputs start at index 1 of
            // this list.
            AnalogOutputValues.Add("Disabled");
            foreach (var value in configuration.AnalogOutputValues)
            {
                AnalogOutputValues.Add(value);
            }
        }

        private void setAlarmValues(SensorConfiguration configuration)
        {
            AlarmValues.Clear();
            
            // Fills the alarm list from the configuration's analog output names, without the
            // leading "Disabled" entry.
            foreach (var value in configuration.AnalogOutputValues)
            {
                AlarmValues.Add(value);
            }
        }

        private void setMbusValues(SensorConfiguration configuration)
        {
            MBusValues.Clear();
            foreach (ValUnit val in configuration.MBusValues)
            {
                // Creates a new ValUnit holding the same Value and a reference to the same
                // UnitList.
                MBusValues.Add(new ValUnit()
                {
                    Value=val.Value,
                    UnitList    =   val.UnitList
                });
            }
        }

        /// <summary>
        /// Linear search with ordinal string equality. If nothing matches, the result equals
        /// MBusValues.Count; for example, three entries and no match return 3, which is not a valid
        /// index.
        /// </summary>
        public int getMbusValueIndex(string val)
        {

            int index = 0;
            foreach(ValUnit unit in MBusValues)
            {
                if(unit.Value==val)
                {
                    break;
                }
                index++;
            }

            return index;
        }

        public MinMaxValue GetValueMinMax(ushort address,String format)
        {
            // Always reads a block of 12 holding registers, then decodes value, min and max in
            // that order using the link's word order.
            ushort[] data=   _modbus.Interface.ReadHoldingRegisters(address, 12);
            ModbusStreamReader reader = new ModbusStreamReader(data, _modbus.WordOrder);
            // "F" is tested first, so a format containing both letters is decoded as float. A
            // format with neither still performs the read but returns a default MinMaxValue.
            if(format.Contains("F"))
            {
               return new MinMaxValue
               {
                   Value=reader.ReadFloat(),
                   Min=reader.ReadFloat(),
                   Max=reader.ReadFloat()
               };
                   
            }
            else if(format.Contains("D"))
            {
                return new MinMaxValue()
                {
                    Value = reader.ReadU32(),
                    Min = reader.ReadU32(),
                    Max = reader.ReadU32()
                };
            }
            return new MinMaxValue();
        }  

        public Dictionary<string, object> GetFactoryData()
        {
            // Each field is a separate device read. An exception from any read propagates, leaving
            // earlier fields already updated and later ones unchanged.
            FactoryData.CodeSignature = _modbus.GetCodeSignatureApp();

            FactoryData.ProductionCode = _modbus.getProductionCode();

            FactoryData.SerialNumber = _modbus.getSerial();

            FactoryData.SoftwareVersion = _modbus.getSwVersion();

            FactoryData.HardwareVersion = _modbus.getHwVersion();

            FactoryData.ProductionDate = _modbus.getProductionDate();

            FactoryData.CalibrationDate = _modbus.getCalDate();

            FactoryData.PartNumber = _modbus.getPartNum();

            // Returns the filled object converted to a name-to-value dictionary by
            // DictionaryFromType.
            return Utilities.DictionaryExtension.DictionaryFromType(FactoryData);
        }

        public Dictionary<string, object> GetCustomerSpecificData()
        {
            // Wraps the same link in a new KmModbus on each call; only the serial and material
            // number are fetched, so MaxPressure is left as it was.
            KmModbus Km = new KmModbus(_modbus);
            CustomerSpecificData.CustomerSerial = Km.GetSerialEvrato();
            CustomerSpecificData.MaterialNumber = Km.GetMaterialNumber();

            return Utilities.DictionaryExtension.DictionaryFromType(CustomerSpecificData);
        }

        /// <summary>
        /// Entries whose Format contains neither "F" nor "D" are skipped. The U32 result is cast to
        /// float, which is exact only up to 16,777,216 (2^24); larger counts are rounded.
        /// </summary>
        public void UpdateDisplayValues()
        {
            foreach(SensorValueModel val in DisplayValues)
            {
                if(val.Format.Contains("F"))
                {
                   val.Update( _modbus.getFloat(val.SelectedRegisterUnit.Register));
                }
                else if(val.Format.Contains("D"))
                {
                    val.Update((float)_modbus.getU32(val.SelectedRegisterUnit.Register));
                }
            }

        }

        public void UpdateActualValues()
        {
            foreach(SensorValueModel val in ActualValues)
            {
                if(val.Format.Contains("F"))
                {
                    val.Update( _modbus.getFloat(val.SelectedRegisterUnit.Register));
                }
                else if(val.Format.Contains("D"))
                {
                    val.Update((float)_modbus.getU32(val.SelectedRegisterUnit.Register));
                }
            }
            
        }

        public void UpdateExtendedValues()
        {
            foreach (SensorValueModel val in ExtendedValues)
            {
               // Each extended value goes through GetValueMinMax, so every entry costs one
               // 12-register read no matter what its Format is.
               val.Update(GetValueMinMax(val.SelectedRegisterUnit.Register, val.Format));
            }
        }

        public void UpdateRawValues()
        {
            foreach (SensorValueModel val in RawValues)
            {
                if(val.Format.Contains("F"))
                {
                   val.Update( _modbus.getFloat(val.SelectedRegisterUnit.Register));
                }
                else if(val.Format.Contains("D"))
                {
                    val.Update((float)_modbus.getU32(val.SelectedRegisterUnit.Register));
                }
                
            }
            
        }

        public void GetDisplayUnits()
        {
            foreach(SensorValueModel val in DisplayValues)
            {
                // Register 0 means no unit register was configured, so those values are skipped.
                if(val.DisplayUnitIndexRegister!=0)
                {
                    val.SetDisplayUnit( _modbus.getU32(val.DisplayUnitIndexRegister));
                }
            }
        }

        public void SetDisplayUnits()
        {
            foreach (SensorValueModel val in DisplayValues)
            {
                if (val.DisplayUnitIndexRegister != 0)
                {
                    // Writes the numeric index that SSUnits.getUnitIndex returns for the current
                    // DisplayUnit text.
                    _modbus.setU32(val.DisplayUnitIndexRegister, SSUnits.getUnitIndex(val.DisplayUnit));
                }
            }
        }

        /// <summary>
        /// Signature comes from FactoryData.CodeSignature, so GetFactoryData should run first;
        /// otherwise it holds whatever FactoryData was created with. Only display and extended
        /// selections are recorded.
        /// </summary>
        public ValueUnitSetting GetValueUnitSettings()
        {
            ValueUnitSetting unitSettings = new ValueUnitSetting();
            unitSettings.Signature = FactoryData.CodeSignature;

            foreach(SensorValueModel val in DisplayValues)
            {
                unitSettings.DisplayValuesSettings.Add(new ValueSetting()
                {
                    Name=val.Name,
                    UnitIndex=val.RegisterUnitList.IndexOf(val.RegisterUnitList.Find(x=>x.Unit==val.SelectedRegisterUnit.Unit))
                });
            }

            foreach (SensorValueModel val in ExtendedValues)
            {
                unitSettings.ExtendedValuesSettings.Add(new ValueSetting()
                {
                    Name = val.Name,
                    UnitIndex = val.RegisterUnitList.IndexOf(val.RegisterUnitList.Find(x => x.Unit == val.SelectedRegisterUnit.Unit))
                });
            }

            return unitSettings;

        }

        public float GetFloat(UInt16 address)
        {
            return _modbus.getFloat(address);
        }

        public uint GetUint32(ushort address)
        {
            return _modbus.getU32(address);
        }

        public float GetFloatInFactoryMode(UInt16 address)
        {
            float val = float.NaN;
            // quitFactoryMode runs even if entering factory mode or the read throws. The exception
            // still propagates, so NaN is returned only if no exception occurs and the read itself
            // yields NaN.
            try
            {
                _modbus.setFactoryMode();
                val = GetFloat(address);

            }
            finally
            {
                _modbus.quitFactoryMode();
            }
            return val;

        }

        public void SetFloat(UInt16 address, float value)
        {
            _modbus.setFloat(address, value);
 
        }

        public void SetFloatInFactoryMode(UInt16 address, float value)
        {
            // As with the read, factory mode is left in the finally block, whether or not the
            // write succeeds.
            try
            {
                _modbus.setFactoryMode();
                SetFloat(address,value);
                
            }
            finally
            {
                _modbus.quitFactoryMode();
            }

        }




    }

}
