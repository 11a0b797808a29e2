/*
 * Declares an empty internal class that holds no constants or members.
 */
using System.Xml.Serialization;
using LandaTra;

namespace DorsaTra
{
    internal class cPressureCalibrationConstants
    {

    }
}
