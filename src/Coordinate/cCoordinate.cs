/*
 * Holds a two-dimensional point as two doubles; the parameterless constructor places it at the
 * origin, and the class is marked serializable.
 */
using System;
using System.Xml.Serialization;

namespace Coordinate
{
    [Serializable()]
    public class cCoordinate
    {
        public cCoordinate()
        {
            X = 0;
            Y = 0;
        }

        public cCoordinate(double X, double Y) 
        {
            this.X = X;
            this.Y = Y;
        }
        public double X { set; get; }
        public double Y { set; get; }  
    }
}
