/*
 * Edits the sensor's oil parameters A, B and Temperature. The model is filled from the device on
 * construction and through GetOilParameterCommand, and SetOilParameterCommand writes the edited
 * values back. Device errors are passed to ExceptionHandler and do not escape the command.
 */
using MvvmFoundation.Wpf;
using Sensor_Service_Software.FO5xx.Model;
using System;
using Utilities;

namespace Sensor_Service_Software.FO5xx.ViewModel
{
    public class FoOilParameterVM : FoBaseVM
    {
        // oil parameter
        private OilParameterModel _OilParameter = new OilParameterModel();

        // oil parameter command
        private RelayCommand _SetOilParameterCommand;
        /// <summary>
        /// Never changed in this class, so both commands stay enabled.
        /// </summary>
        private bool IsSetOilParameterAble = true;

        private RelayCommand _GetOilParameterCommand;
        private bool IsGetOilParameterAble = true;

        public FoOilParameterVM(FoModbus sensor) : base(sensor)
        {
            // Loads the current device values so the view opens showing them.
            GetOilParameter();
        }
        
        public OilParameterModel OilParameter
        {
            get { return _OilParameter; }
            set
            {
                _OilParameter = value;
            }
        }

        // set oil parameters
        public RelayCommand SetOilParameterCommand
        {
            // Created on first access and cached, so every binding shares one command instance.
            get { return _SetOilParameterCommand ?? (_SetOilParameterCommand = new RelayCommand(SetOilParameter, CanSetOilParameter)); }
        }

        private bool CanSetOilParameter()
        {
            return IsSetOilParameterAble;
        }
        private void SetOilParameter()
        {
            try
            {
                // Copies the model's three values into a new OilParameter for the write.
                _sensor.setOilParameter(new OilParameter(_OilParameter.A, _OilParameter.B, _OilParameter.Temperature));
            }
            catch(Exception ex)
            {
                ExceptionHandler.Handle(ex);
            }
        }

        // get oil parameters
        public RelayCommand GetOilParameterCommand
        {
            get { return _GetOilParameterCommand ?? (_GetOilParameterCommand = new RelayCommand(GetOilParameter, CanGetOilParameter)); }
        }

        private bool CanGetOilParameter()
        {
            return IsGetOilParameterAble;
        }
        private void GetOilParameter()
        {
            try
            {
                // Passes the device values to the existing model's Set instead of replacing
                // OilParameter, so views bound to that instance keep it.
                OilParameter.Set(_sensor.getOilParameter());
            }
            catch (Exception ex)
            {
                ExceptionHandler.Handle(ex);
            }
        }
    }
}
