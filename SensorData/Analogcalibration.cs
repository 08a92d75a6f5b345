using System;

namespace SensorData
{
    // Analog calibration state machine
    public enum AnalogCalState
    {
        /// <summary>
        /// States of a two-point calibration: reset, then the low point, then the high point.
        /// </summary>
        ANRESET,
        ANACALLOW,
        ANACALHIGH,
    }
   
    /// <summary>
    /// Settings for one analog output: an index, an error index, and the scale values at the low
    /// and high ends.
    /// </summary>
    public struct AnaSetDat
    {
        int _index;
        int _errorIndex;
        float _scaleLow;
        float _scaleHigh;

        public int Index { get => _index; set => _index = value; }
        public int ErrorIndex { get => _errorIndex; set => _errorIndex = value; }
        public float ScaleLow { get => _scaleLow; set => _scaleLow = value; }
        public float ScaleHigh { get => _scaleHigh; set => _scaleHigh = value; }
    }
       
    /// <summary>
    /// Two-point calibration of a current loop. Each point pairs the target current with the
    /// current actually measured.
    /// </summary>
    public class Analog4_20Calibration
        //Calibration Values for connected Current loop. [mA]
    {
        /// <summary>
        /// Displayed target current for 4mA
        /// </summary>
        public float CurrentLow = 0;
        /// <summary>
        /// Actual value of 4mA Current
        /// </summary>
        public float CurrentLowIs = 0;

        /// <summary>
        /// Displayed target current for 20 mA
        /// </summary>
        public float CurrentHigh = 0;
        /// <summary>
        /// Actual value of 20mA current
        /// </summary>
        public float CurrentHighIs = 0;


        public Analog4_20Calibration()
        {

        }
        /// <summary>
        /// Arguments go in the order low target, low measured, high target, high measured.
        /// </summary>
        public Analog4_20Calibration(float currentLow, float currentLowIs, float currentHigh, float currentHighIs)
        {
            CurrentLow = currentLow;
            CurrentLowIs = currentLowIs;
            CurrentHigh = currentHigh;
            CurrentHighIs = currentHighIs;
        }
        
    }

    /// <summary>
    /// Calibration and check record for one analog channel. "Is" fields hold the currents measured
    /// on the loop, the others the values the sensor shows or is given.
    /// </summary>
    public class AnalogCalibration
        //Standard calibration for most sensors
    {
        public eAnalogChannel SensorAnalogChannel;
        /// <summary>
        /// Testboard Channel (only FA500-DP has 2
        /// USB 0,1: FA500 - DP  Ch.0 or Ch.1
        /// RS485 0: FA500-DP Ch.0
        /// 
        /// </summary>
        public UInt16 TestboardChannel;
        /// <summary>
        /// Not set by either constructor, so it stays DateTime.MinValue until assigned.
        /// </summary>
        public DateTime Date;
        
               
        /// <summary>
        /// Displayed current low Value from sensor [A]
        /// </summary>
        public float CalibrationCurrentLow = 0;
        /// <summary>
        /// actual value from current loop
        /// </summary>
        public float CalibrationCurrentLowIs = 0;

        /// <summary>
        /// Displayed current high Value from sensor [A]
        /// </summary>
        public float CalibrationCurrentHigh = 0;
        /// <summary>
        /// actual value from current loop
        /// </summary>
        public float CalibrationCurrentHighIs = 0;

        /// <summary>
        /// Checkvalue issued to sensor
        /// </summary>
        public float CheckCurrentLow = 0;
        /// <summary>
        /// Actual Value
        /// </summary>
        public float CheckCurrentLowIs = 0;

        /// <summary>
        /// Checkvalue issued to sensor
        /// </summary>
        public float CheckCurrentHigh = 0;
        /// <summary>
        ///  Actual Value
        /// </summary>
        public float CheckCurrentHighIs = 0;

        public float AnaInTheLoopIcheck = 0;

        /// <summary>
        /// Both results start as passed and only turn false when a step fails.
        /// </summary>
        public bool CalibrationResult = true;
        public bool TestResult = true;
        

/// <summary>
/// Testboard channel and sensor analog channel are separate numbers. One names the input on the
/// testboard, the other the output on the sensor.
/// </summary>
public AnalogCalibration(UInt16 testboardchannel, eAnalogChannel sensorAnalogChannel)
        {
            TestboardChannel = testboardchannel;
            SensorAnalogChannel = sensorAnalogChannel;
        }
        /// <summary>
        /// TestboardChannel stays 0 with this constructor.
        /// </summary>
        public AnalogCalibration(eAnalogChannel sensorAnalogChannel)
        {
            SensorAnalogChannel = sensorAnalogChannel;
        }
        /// <summary>
        /// Collects repeated readings so a calibration point can use their mean.
        /// </summary>
        public Average average = new Average();
    }
}
