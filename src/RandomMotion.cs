/*
 * Supplies random offsets and angles for bindings. Every getter draws a fresh value and nothing is
 * stored. Rand only raises PropertyChanged for all five properties, which makes bound targets read
 * them again and get new values.
 */
using System;
using System.ComponentModel;

namespace DorreTor
{
    public class RandomMotion : INotifyPropertyChanged
    {
        public interface ISize
        {
            double W();
            double H();
        }

        public ISize size;

        public RandomMotion(ISize size)
        {
            this.size = size;
        }

        Random rand = new Random((int)DateTime.Now.Ticks);
        double Seed
        {
            // The difference of two draws from [0, 1) lies in (-1, 1), and values near 0 are
            // likelier than values near the ends; for example, 0.7 - 0.2 gives 0.5.
            get { return rand.NextDouble() - rand.NextDouble(); }
        }

        public void Rand()
        {
            OnPropertyChanged("X");
            OnPropertyChanged("Y");
            OnPropertyChanged("Angle");
            OnPropertyChanged("AngleX");
            OnPropertyChanged("AngleY");
        }

        public double X
        {
            // The range reaches twice the width either way: with W() = 100 and a seed of 0.25, X
            // is 50.
            get { return Seed * size.W() * 2; }
        }

        public double Y
        {
            get { return Seed * size.H() * 2; }
        }

        public double Angle
        {
            get { return Seed * 180; }
        }

        public double AngleX
        {
            get { return Seed * 180; }
        }

        public double AngleY
        {
            get { return Seed * 180; }
        }
        #region Notify

        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }

    
}
