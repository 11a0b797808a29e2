/*
 * Saves and loads one device's data as an XML file in DataDirectory: its properties plus the local
 * and remote lists of adjusted and calibrated points. save gathers the point lists from the adjust
 * and calibration procedure entries that refer to the same device object, backs up any existing
 * file under the next free numbered name and serializes a DataContainer. load does the reverse,
 * copying the stored properties onto the device while putting back its version, serial number and
 * model, and writing the stored points into the matching procedure entries, adding an entry when
 * none exists.
 */
using System;
using MathNet.Numerics.LinearAlgebra.Double;
using System.Xml.Serialization;
using System.IO;
using System.Windows.Forms;
using System.Reflection;
using LandaTra;

namespace DorsaTra
{
    public static class cREPiTEXNetDataConstants
    {
        /// <summary>
        /// Relative path, so it resolves against the process's current directory.
        /// </summary>
        public static readonly string DefaultDirectory = "REPiTEXNetData";
        public static readonly string DefaultExtension = ".repidt";
    }

    public class cREPiTEXNetData
    {
        /// <summary>
        /// Both procedures must be set, through the four-argument save or load or directly, before
        /// the two-argument overloads run, because those read them.
        /// </summary>
        public cPressureAdjustProcedure AdjustProcedure;
        public cPressureCalibrationProcedure CalibrationProcedure;
        public string DataDirectory
        {
            get;
            set;
        }

        public cREPiTEXNetData()
        {
            DataDirectory = cREPiTEXNetDataConstants.DefaultDirectory;
        }

        public void save(cREPiTEXNet REPiTEXNet, String FileName, cPressureAdjustProcedure AdjustProcedure, cPressureCalibrationProcedure CalibrationProcedure)
        {
            this.AdjustProcedure = AdjustProcedure;
            this.CalibrationProcedure = CalibrationProcedure;
            save(REPiTEXNet, FileName);
        }



        public void save(cREPiTEXNet REPiTEXNet, String FileName)
        {
            if (!Directory.Exists(DataDirectory))
            {
                Directory.CreateDirectory(DataDirectory);
            }
            // Only the base name of FileName is used: any directory or extension is dropped and
            // .repidt appended, so unit7.txt becomes unit7.repidt inside DataDirectory.
            String fName = DataDirectory + "\\" + Path.GetFileNameWithoutExtension(FileName) + cREPiTEXNetDataConstants.DefaultExtension;
            // copy data file to a backup and create a new one
            if (File.Exists(fName))
            {
                String basename = Path.GetFileNameWithoutExtension(FileName);
                String ext = cREPiTEXNetDataConstants.DefaultExtension;
                int idx = 0;
                String backupName;
                do
                {// loop interation until next idx filename that doesn't exist
                    // Backups take the first unused three-digit suffix: with unit7_000 and
                    // unit7_001 present, the copy goes to unit7_002.repidt; index 1000 and above
                    // simply print wider.
                    backupName = DataDirectory + "\\" + basename + "_" + idx.ToString("000") + ext;
                    idx++;
                }
                while (File.Exists(backupName));
                File.Copy(fName, backupName);
            }
            // save file containing all adjustments and calibrations for this REPiTEXNet
            XmlSerializer serializer = new XmlSerializer(typeof(DataContainer));
            DataContainer data = new DataContainer();
            // StreamWriter replaces the existing file's contents, which is why the backup copy is
            // made first.
            using (var file = new StreamWriter(fName))
            {
                data.REPiTEXNetProperties = new cREPiTEXNetProperties(REPiTEXNet);
                // If several entries refer to this device, CopyBindingList clears the target each
                // time, so the points of the last matching entry are the ones saved.
                foreach (cREPiTEXNetToAdjust REPiTEXNetToAdjust in AdjustProcedure.REPiTEXNetToAdjust)
                {
                    // only the REPiTEXNet received will be saved, so all adjustments and calibrations for this specific REPiTEXNet need to be added
                    if (REPiTEXNetToAdjust.REPiTEXNet == REPiTEXNet) // comparing references - not values!
                    {
                        CopyBindingList<cPressureAdjustedPoint>(REPiTEXNetToAdjust.LocalSensorAdjustedPoints, data.LocalAdjustedPoints);
                        CopyBindingList<cPressureAdjustedPoint>(REPiTEXNetToAdjust.RemoteSensorAdjustedPoints, data.RemoteAdjustedPoints);
                    }
                }
                foreach (cREPiTEXNetToCalibrate REPiTEXNetToCalibrate in CalibrationProcedure.REPiTEXNetToCalibrate)
                {
                    // only the REPiTEXNet received will be saved, so all adjustments and calibrations for this specific REPiTEXNet need to be added
                    if (REPiTEXNetToCalibrate.REPiTEXNet == REPiTEXNet) // comparing references - not values!
                    {
                        CopyBindingList<cPressureCalibratedPoint>(REPiTEXNetToCalibrate.LocalSensorCalibratedPoints, data.LocalCalibratedPoints);
                        CopyBindingList<cPressureCalibratedPoint>(REPiTEXNetToCalibrate.RemoteSensorCalibratedPoints, data.RemoteCalibratedPoints);
                    }
                }
                serializer.Serialize(file, data);
            }
        }

        public void load(cREPiTEXNet REPiTEXNet, String FileName, cPressureAdjustProcedure AdjustProcedure, cPressureCalibrationProcedure CalibrationProcedure)
        {
            this.AdjustProcedure = AdjustProcedure;
            this.CalibrationProcedure = CalibrationProcedure;
            load(REPiTEXNet, FileName);

        }

        /// <summary>
        /// CheckCharacters false lets characters that XML forbids through instead of throwing; load
        /// configures its reader the same way.
        /// </summary>
        public static T Deserialize<T>(string xml)
        {
            var xmlReaderSettings = new System.Xml.XmlReaderSettings()
            {
                CheckCharacters = false
            };

            var xmlReader = System.Xml.XmlReader.Create(new System.IO.StringReader(xml), xmlReaderSettings);

            var dcs = new XmlSerializer(typeof(T));
            return (T)dcs.Deserialize(xmlReader);
        }

        public void load(cREPiTEXNet REPiTEXNet, String FileName)
        {
            // Same naming rule as save; when the file does not exist, neither the device nor the
            // procedures change.
            String fName = DataDirectory + "\\" + Path.GetFileNameWithoutExtension(FileName) + cREPiTEXNetDataConstants.DefaultExtension;
            // load file containing all adjustments and calibrations for this REPiTEXNet
            if (File.Exists(fName))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(DataContainer));
                using (StreamReader file = new StreamReader(fName))
                {
                    var xmlReaderSettings = new System.Xml.XmlReaderSettings()
                    {
                        CheckCharacters = false
                    };

                    var xmlReader = System.Xml.XmlReader.Create(file, xmlReaderSettings);
                    DataContainer data = (DataContainer)serializer.Deserialize(xmlReader);
                    // Taken before the copy below; the three assignments after the copy put its
                    // Version, SerialNumber and Model back onto the device.
                    cREPiTEXNetProperties Properties = new cREPiTEXNetProperties(REPiTEXNet);
                    CopyAllTo<cREPiTEXNetProperties>(data.REPiTEXNetProperties, REPiTEXNet);
                    REPiTEXNet.Version = Properties.Version;    //restore FW version
                    REPiTEXNet.SerialNumber = Properties.SerialNumber;  // restore Device Serial number
                    REPiTEXNet.Model = Properties.Model; // restore device Model

                    bool AdjustToAdd = false;
                    // Every entry for this device receives the file's points; AdjustToAdd only
                    // records whether any entry was found.
                    foreach (cREPiTEXNetToAdjust REPiTEXNetToAdjust in AdjustProcedure.REPiTEXNetToAdjust)
                    {// first look if there is a data in AdjustProcedure to save
                        if (REPiTEXNetToAdjust.REPiTEXNet == REPiTEXNet) // comparing references - not values!
                        {
                            CopyBindingList<cPressureAdjustedPoint>(data.LocalAdjustedPoints, REPiTEXNetToAdjust.LocalSensorAdjustedPoints);
                            CopyBindingList<cPressureAdjustedPoint>(data.RemoteAdjustedPoints, REPiTEXNetToAdjust.RemoteSensorAdjustedPoints);
                            AdjustToAdd = true;
                        }
                    }
                    if (AdjustToAdd == false)
                    {// if nothing was found, then we need to add one REPiTEXNetToAdjust in the AdjustProcedure
                        // With no matching entry a new one is created for this device, so after a
                        // load each procedure holds at least one entry for it.
                        cREPiTEXNetToAdjust AdjustProcedureToAdd = new cREPiTEXNetToAdjust(REPiTEXNet);
                        CopyBindingList<cPressureAdjustedPoint>(data.LocalAdjustedPoints, AdjustProcedureToAdd.LocalSensorAdjustedPoints);
                        CopyBindingList<cPressureAdjustedPoint>(data.RemoteAdjustedPoints, AdjustProcedureToAdd.RemoteSensorAdjustedPoints);
                        AdjustProcedure.REPiTEXNetToAdjust.Add(AdjustProcedureToAdd);
                    }
                    bool CalibrationToAdd = false;
                    foreach (cREPiTEXNetToCalibrate REPiTEXNetToCalibrate in CalibrationProcedure.REPiTEXNetToCalibrate)
                    {// first look if there is a data in CalibrationProcedure to save 
                        if (REPiTEXNetToCalibrate.REPiTEXNet == REPiTEXNet) // comparing references - not values!
                        {
                            CopyBindingList<cPressureCalibratedPoint>(data.LocalCalibratedPoints, REPiTEXNetToCalibrate.LocalSensorCalibratedPoints);
                            CopyBindingList<cPressureCalibratedPoint>(data.RemoteCalibratedPoints, REPiTEXNetToCalibrate.RemoteSensorCalibratedPoints);
                            CalibrationToAdd = true;
                        }
                    }
                    if (CalibrationToAdd == false)
                    {// if nothing was found, then we need to add one REPiTEXNetToCalibrate in the CalibrationProcedure
                        cREPiTEXNetToCalibrate CalibrationProcedureToAdd = new cREPiTEXNetToCalibrate(REPiTEXNet);
                        CopyBindingList<cPressureCalibratedPoint>(data.LocalCalibratedPoints, CalibrationProcedureToAdd.LocalSensorCalibratedPoints);
                        CopyBindingList<cPressureCalibratedPoint>(data.RemoteCalibratedPoints, CalibrationProcedureToAdd.RemoteSensorCalibratedPoints);
                        CalibrationProcedure.REPiTEXNetToCalibrate.Add(CalibrationProcedureToAdd);
                    }
                }
            }
        }

        /// <summary>
        /// Copies the public properties and fields of typeof(T), not of the runtime type, so extra
        /// members of a derived target are left alone; every public property of T needs a setter,
        /// since SetValue is called on each.
        /// </summary>
        private void CopyAllTo<T>(T source, T target)
        {
            Type type = typeof(T);

            foreach (var sourceProperty in type.GetProperties())
            {
                type.GetProperty(sourceProperty.Name).SetValue(target, sourceProperty.GetValue(source, null), null);
            }
            foreach (var sourceField in type.GetFields())
            {
                type.GetField(sourceField.Name).SetValue(target, sourceField.GetValue(source));
            }
        }

        private void CopyBindingList<T>(SafeBindingList<T> source, SafeBindingList<T> target)
        {// generic function to copy the elements of one binding list (source) to the other (target)
            // Target is cleared first, so it ends with exactly the source's items in source order;
            // an empty source empties it.
            target.Clear();
            foreach (var item in source)
                target.Add(item);
        }




        [Serializable]
        public class DataContainer
        {
            public SafeBindingList<cPressureAdjustedPoint> LocalAdjustedPoints { get; set; }
            public SafeBindingList<cPressureCalibratedPoint> LocalCalibratedPoints { get; set; }
            public SafeBindingList<cPressureAdjustedPoint> RemoteAdjustedPoints { get; set; }
            public SafeBindingList<cPressureCalibratedPoint> RemoteCalibratedPoints { get; set; }
            public cREPiTEXNetProperties REPiTEXNetProperties { get; set; }

            /// <summary>
            /// XmlSerializer creates the container through this constructor, so an element missing
            /// from a file leaves an empty list or default properties rather than null.
            /// </summary>
            public DataContainer()
            {
                LocalAdjustedPoints = new SafeBindingList<cPressureAdjustedPoint>();
                LocalCalibratedPoints = new SafeBindingList<cPressureCalibratedPoint>();
                RemoteAdjustedPoints = new SafeBindingList<cPressureAdjustedPoint>();
                RemoteCalibratedPoints = new SafeBindingList<cPressureCalibratedPoint>();
                REPiTEXNetProperties = new cREPiTEXNetProperties();

            }
        }
    }
}
