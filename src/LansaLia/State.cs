/*
 * Defines a property-change base class and State, a snapshot of cockpit controls. State covers
 * lamp and turn switches, key and wiper positions, seat belt, horn, gear selections, pedal and
 * handbrake values with src counterparts, wheel position, force and four keys. Its properties are
 * automatic, so assigning one never calls OnPropertyChanged. PropertyChanged is raised only when a
 * subclass or other code calls that method with a property name.
 */
using System.ComponentModel;

namespace LansaLia
{
    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
		    // Copying the delegate to a local first means a handler that another thread removes
		    // between the null check and the call cannot cause a null reference.
		    var ev = PropertyChanged ;
    	    if(ev != null) ev(this,new PropertyChangedEventArgs(propertyName));
	    }
    }

    public class State : ViewModelBase
    {

        /// <summary>
        /// front fog lighting
        /// </summary>
        [DefaultValue(false)]
        public virtual bool Frontfoglamp { get; set; }

        /// <summary>
        /// rear fog lighting
        /// </summary>
        public bool FRfoglight { get; set; }

        /// <summary>
        /// emergency lighting
        /// </summary>
        public bool Emergency { get; set; }
        

        public bool TurnRight { get; set; }
        
        public bool TurnLeft { get; set; }
        

        public bool Outlinelamp { get; set; }
        

        public bool Lowbeam { get; set; }
        

        public bool Highbeam { get; set; }
        

        public bool HighbeamRaise { get; set; }

        #region key & wiper
        public bool KEYACC { get; set; }

        public bool KEYON { get; set; }

        public bool KEYStart { get; set; }

        public bool WiperHigh { get; set; }

        public bool WiperMist { get; set; }

        public bool WiperINT { get; set; }

        public bool WiperLow { get; set; }

        public bool WiperRaise { get; set; }

        /// <summary>
        /// As above, the attribute does not assign 0; the int already starts at 0.
        /// </summary>
        [System.ComponentModel.DefaultValue(0)]
        public int WiperSpeed { get; set; }
        #endregion

        public bool SafeBelt { get; set; }

        public bool Horn { get; set; }
        #region Gear
        public bool Gear1 { get; set; }

        public bool Gear2 { get; set; }

        public bool Gear3 { get; set; }

        public bool Gear4 { get; set; }

        public bool Gear5 { get; set; }

        public bool GearR { get; set; }
        #endregion


        /// <summary>
        /// Handbrake and Brake are marked 0 to 1, but nothing here clamps them. Clutch is a float,
        /// while the other pedal values are double.
        /// </summary>
        [System.ComponentModel.DefaultValue(0)]
        public double Handbrake { get; set; }           // 0 ~ 1

        public double Throttle { get; set; }

        public double Brake { get; set; }               // 0 ~ 1

        public float Clutch { get; set; }

        /// <summary>
        /// The src values sit next to Handbrake, Throttle, Brake and Clutch as separate properties;
        /// nothing in State links a src value to its partner.
        /// </summary>
        public double srcHandbrake { get; set; }           // 0 ~ 1

        public double srcThrottle { get; set; }

        public double srcBrake { get; set; }               // 0 ~ 1

        public double srcClutch { get; set; }

        public double WheelPos { get; set; }

        public double Force { get; set; }

        #region key status
        public bool KEY1 { get; set; }

        public bool KEY2 { get; set; }

        public bool KEY3 { get; set; }

        public bool KEY4 { get; set; }
        #endregion

    }
}
