/*
 * Lets the user pick a preset oil and write its parameters to the sensor, and shows which preset
 * the sensor currently holds. A fixed list of presets is built first. The device's A, B and
 * Temperature are then read and matched against the presets, and when nothing matches, the Custom
 * entry is selected. The set command is disabled while the selection is named Custom, and device
 * errors go to ExceptionHandler.
 */
using MvvmFoundation.Wpf;
using Sensor_Service_Software.FO5xx.Model;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Utilities;

namespace Sensor_Service_Software.FO5xx.ViewModel
{
    public class FoOilSelectionVM : FoBaseVM
    {
        // oil parameter
        private ObservableCollection<Oil> _Oils = new ObservableCollection<Oil>();
        /// <summary>
        /// Replaced by one of the Oils entries when GetOilParameter runs at construction.
        /// </summary>
        private Oil _SelectedOil = new Oil();

        // oil parameter command
        private RelayCommand _SetOilParameterCommand;
        private bool IsSetOilParameterAble = true;

        private RelayCommand _GetOilParameterCommand;
        private bool IsGetOilParameterAble = true;

        public FoOilSelectionVM(FoModbus sensor) : base(sensor)
        {
            // The presets must exist before GetOilParameter matches the device values against
            // them.
            InitOils();
            GetOilParameter();
        }

        public ObservableCollection<Oil> Oils
        {
            get 
            { 
                return _Oils; 
            }
            set
            {
                _Oils = value;
                RaisePropertyChanged("Oils");
            }
        }
        
        public Oil SelectedOil
        {
            get { return _SelectedOil; }
            set
            {
                _SelectedOil = value;
                RaisePropertyChanged("SelectedOil");
            }
        }

        /// <summary>
        /// The list order is the display order. The Custom entry also serves as the fallback
        /// selection in GetOilParameter.
        /// </summary>
        private void InitOils()
        {
            Oils.Add(new Oil()
            {
                Name = eOilName.Transformer.ToDescription(),
                Parameter = new OilParameter(-1663.33f, 7.36f, 20)
            });
            Oils.Add(new Oil()
            {
                Name = eOilName.Lubrication.ToDescription(),
                Parameter = new OilParameter(-979.96f, 5.85f, 20)
            });
            Oils.Add(new Oil()
            {
                Name = eOilName.Custom.ToDescription(),
                Parameter = new OilParameter(-1600.99f, 7.99f, 21)
            });
        }

        // set oil parameters
        public RelayCommand SetOilParameterCommand
        {
            get { return _SetOilParameterCommand ?? (_SetOilParameterCommand = new RelayCommand(SetOilParameter, CanSetOilParameter)); }
        }

        private bool CanSetOilParameter()
        {
            // Compares the name with the literal "Custom". The flag is recomputed each time the
            // command queries it.
            if (SelectedOil.Name.Equals("Custom"))
            {
                IsSetOilParameterAble = false;
            }
            else
            {
                IsSetOilParameterAble = true;
            }
            return IsSetOilParameterAble;
        }
        private void SetOilParameter()
        {
            try
            {
                // Copies the preset's values into a new OilParameter, so the write never shares
                // the preset instance.
                _sensor.setOilParameter(new OilParameter(SelectedOil.Parameter.A, SelectedOil.Parameter.B, SelectedOil.Parameter.Temperature));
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
                OilParameter oil = _sensor.getOilParameter();
                // Cleared first so the check below can tell whether any preset matched.
                SelectedOil = null;
                foreach (Oil o in Oils)
                {
                    // All three values must be exactly equal. The loop has no break, so the last
                    // matching preset wins, e.g. device values -979.96, 5.85, 20 select
                    // Lubrication.
                    if( o.Parameter.A == oil.A && o.Parameter.B == oil.B && o.Parameter.Temperature == oil.Temperature)
                    {
                        SelectedOil = o;
                    }
                }

                if(SelectedOil == null)
                {
                    // First throws if no entry has the Custom name; that exception is caught below
                    // like a device error.
                    SelectedOil = Oils.First(x => x.Name.Equals(eOilName.Custom.ToDescription()));
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.Handle(ex);
            }
        }
    }
}
