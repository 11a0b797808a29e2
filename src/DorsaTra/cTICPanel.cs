/*
 * Prepares leak autotuning and loads a leak curve into the device link. LoadLeakFile() pads the
 * pressure/rate points with one extra point at each end and packs each pair into a 32-bit word in
 * REPi.LocalParamsFile. It also sets numPoints, which performAutotuneLeak() requires to be at
 * least 5 before it copies model settings into autoTunning.
 */
using System.Runtime.Versioning;
using DorsaTra.AutoTunning;

namespace DorsaTra
{
    public partial class cTICPanel
    {
        
        /// <summary>
        /// Returns true only when the autotuning state is eIDLE. In that case it copies the model
        /// values, then sets all three manual flags for sensor models 3 and 4 and clears them for
        /// any other model.
        /// </summary>
        public bool performAutotuneLeak()
        {
            bool ret = false;
            if (numPoints < 5) return false;
            if (autoTunning.state == cAutoTunning.eAutoTunningState.eIDLE)
            {
                autoTunning.containerGlobalAttenuation = REPi.Model.GLOBAL_ATTENUATION;
                autoTunning.containerTransitionDelay = REPi.Model.CONT_TRAN_DELAY;
                autoTunning.containerTransitionRate = REPi.Model.CONT_TRAN_RATE;
                if (REPi.SensorModel == 3 | REPi.SensorModel == 4)
                {
                    autoTunning.contDelayManual = true;
                    autoTunning.contTransRateManual = true;
                    autoTunning.globalAttenuationManual = true;
                }
                else
                {
                    autoTunning.contDelayManual = false;
                    autoTunning.contTransRateManual = false;
                    autoTunning.globalAttenuationManual = false;
                }
                ret = true;
            }
            return ret;
        }

        public bool LoadLeakFile(int lowPressPulseWidth, int highPressPulseWidth, double[] points, double[] rates)
        {
            if (lowPressPulseWidth > uint.MaxValue) return false;
            if (highPressPulseWidth > uint.MaxValue) return false;
            if (points.Length != rates.Length) return false;
            

                REPi.LocalMinOpenSpeed = (uint)(lowPressPulseWidth);
                REPi.localMinOpenSpeedHiPress = (uint)(highPressPulseWidth);
                REPi.LocalParamLimits = new float[2];
                REPi.LocalParamLimits[0] = 0;
                REPi.LocalParamLimits[1] = 0;
                // Example: points {100, 200} with rates {2, 3} become X {95, 100, 200, 205} and Y
                // {2, 2, 3, 3}. That makes numPoints 4 and LocalParamLimits[1] 8.
                leakConfigPressX = new float[points.Length + 2];
                leakConfigRateY = new float[points.Length + 2];
                for (int i = 0; i < points.Length; i++)
                {
                    leakConfigPressX[i + 1] = (float)points[i];
                    leakConfigRateY[i + 1] = (float)rates[i];
              
                }
                 leakConfigPressX[0] = leakConfigPressX[1] - 5;
                leakConfigRateY[0] = leakConfigRateY[1];
                leakConfigPressX[leakConfigPressX.Length-1] = leakConfigPressX[leakConfigPressX.Length - 2] + 5;
                leakConfigRateY[leakConfigPressX.Length-1] = leakConfigRateY[leakConfigPressX.Length-2];
                numPoints = (uint)leakConfigRateY.Length;
                REPi.LocalParamsFile = new uint[numPoints];
                ulong value;
                uint value2;
                for (int i = 0; i < numPoints; i++)
                {
                    // The pressure is truncated to a whole number, and only its low 16 bits
                    // survive the shift. The rate is multiplied by 10 and truncated into the low
                    // half.
                    value = (ulong)leakConfigPressX[i];
                    if (value > uint.MaxValue)
                    {
                        return false;
                    }
                    // For a pressure of 100 and a rate of 2.5 the value is 0x00640019.
                    value2 = (0xFFFF0000 & ((uint)(value << 16))) | (0x0000FFFF & (uint)(leakConfigRateY[i] * 10));
                    REPi.LocalParamsFile[i] = value2;
                }
                
                REPi.LocalParamLimits[0] = 0;
                REPi.LocalParamLimits[1] = numPoints * 2;
                return true;
            
        }
    }

}
