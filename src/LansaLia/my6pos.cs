/*
 * A bindable six-value pose: X, Y and Z translations, plus A, B and C angles stored in radians.
 * Every assignment raises PropertyChanged with the property's name, even when the value is
 * unchanged. ADU and BDU are degree views of A and B, and setting A or B also announces the
 * matching degree property so bound views of both stay in step. C has no degree view.
 */
using System;

namespace LansaLia
{
  public   class my6pos:System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// All three angles start at 0 radians, like the translations.
        /// </summary>
        double a, b, c;
        double x = 0;
        double y = 0;
        double z = 0;

        public double X
        {
            get { return x; }  
            set { x = value;
            // The null check skips notification when no listener is subscribed.
            if (PropertyChanged != null)
            {
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("X"));
            }
            
            }
        }
        public double Y
        {
            get { return y; }
            set { y = value;
            
            if (PropertyChanged != null)
            {
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("Y"));
            }
            }
        }
        public double Z
        {
            get { return z; }
            set { z = value ;
            if (PropertyChanged != null)
            {
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("Z"));
            }
            }
        }
        public double A
        {
            get { return a; }
            // Raises A first and then ADU, so a listener on A can already read the new degree
            // value.
            set { a = value; if (PropertyChanged != null)
            {
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("A"));
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("ADU"));
            }}
        }
        public double ADU
        {
            // Radians to degrees: a = π/2 reads as 90.
            get { return a*180/Math.PI; }
            // The setter converts from degrees and goes through A, which notifies.
            set { A = value * Math.PI / 180; }
        }
        public double BDU
        {
            // Reads b in degrees, e.g. b = π/6 gives 30; the setter converts through B.
            get { return b * 180 / Math.PI; }
            set
            {
                B = value * Math.PI / 180;
            }
        }
        public double B
        {
            get { return b; }
            set
            {
                b = value; if (PropertyChanged != null)
                {
                    this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("B"));        
                    this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("BDU"));
                }
            }
        }
        public double C
        {
            get { return c; }
            set
            {
                // Only C is announced, because no degree property depends on it.
                c = value; if (PropertyChanged != null)
                {
                    this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("C"));
                }
            }
        }
    }
}
