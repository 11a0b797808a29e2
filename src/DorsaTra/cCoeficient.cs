/*
 * A serializable holder for one double, stored in a private auto-property, with no change
 * notification.
 */
namespace DorsaTra
{
    using System;

    [Serializable]
    public class cCoeficient
    {
        private double coeficient { get; set; }

        public double Coeficient
        {
            get { return this.coeficient; }
            set
            {
                if (this.coeficient != value)
                {
                    this.coeficient = value;
                }
            }
        }
    }
}
