using DorsaTra.AutoTunning;

namespace DorsaTra
{
    public partial class cTICPanel
    {
        /// <summary>
        /// One line of a step log. Lists of it bind to a grid as a Value column (a list of plain
        /// strings would show their Length).
        /// </summary>
        public class StringValue
        {
            public StringValue(string value)
            {
                Value = value;
            }
            public string Value { get; set; }
        }

        /// <summary>
        /// Leak curve and model values of the regulator the panel tunes, as LoadLeakFile and
        /// performAutotuneLeak use them.
        /// </summary>
        public class cTICRegulator
        {
            public class cTICModel
            {
                public float GLOBAL_ATTENUATION;
                public float CONT_TRAN_DELAY;
                public float CONT_TRAN_RATE;
            }
            public cTICModel Model = new cTICModel();
            public int SensorModel;
            public uint LocalMinOpenSpeed;
            public uint localMinOpenSpeedHiPress;
            public float[] LocalParamLimits;
            public uint[] LocalParamsFile;
        }

        uint numPoints;
        float[] leakConfigPressX;
        float[] leakConfigRateY;
        public cAutoTunning autoTunning = new cAutoTunning();
        public cTICRegulator REPi = new cTICRegulator();
    }
}
