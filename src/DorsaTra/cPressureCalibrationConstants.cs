using mbusmaster;
using mbusmaster.helpers;
using System.Xml.Serialization;
using LandaTra;
using LandaTra.Legends;
using LandaTra.Util;
using LandaTra.Util.TREE;

namespace DorsaTra
{
    /// <summary>
    /// Holds no members.
    /// </summary>
    internal class cPressureCalibrationConstants
    {

    }
}
