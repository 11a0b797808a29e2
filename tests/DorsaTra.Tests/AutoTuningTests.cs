using System;
using System.Diagnostics;
using System.Threading;
using DorsaTra.AutoTunning;
using Xunit;

namespace DorsaTra.Tests
{
    /// <summary>Auto-tuning: TIC panel, noise meter and valve response meter (ptys 70-79).</summary>
    public class AutoTuningTests
    {
        [Fact]
        public void TICPanelPacksTheLeakCurveAndPreparesTheAutoTuner()
        {
            var panel = new cTICPanel();
            Assert.False(panel.performAutotuneLeak());
            Assert.True(panel.LoadLeakFile(1500, 1700, new double[] { 100, 200, 300 }, new double[] { 2.5, 3, 4 }));
            Assert.Equal(new uint[] { (95u << 16) | 25, (100u << 16) | 25, (200u << 16) | 30, (300u << 16) | 40, (305u << 16) | 40 },
                panel.REPi.LocalParamsFile);
            Assert.Equal(new float[] { 0, 10 }, panel.REPi.LocalParamLimits);
            Assert.Equal(1500u, panel.REPi.LocalMinOpenSpeed);

            panel.REPi.Model.GLOBAL_ATTENUATION = 0.5f;
            panel.REPi.Model.CONT_TRAN_DELAY = 20;
            panel.REPi.Model.CONT_TRAN_RATE = 3;
            panel.REPi.SensorModel = 3;
            Assert.True(panel.performAutotuneLeak());
            Assert.Equal(0.5f, panel.autoTunning.containerGlobalAttenuation);
            Assert.Equal(20f, panel.autoTunning.containerTransitionDelay);
            Assert.Equal(3f, panel.autoTunning.containerTransitionRate);
            Assert.True(panel.autoTunning.contDelayManual && panel.autoTunning.contTransRateManual && panel.autoTunning.globalAttenuationManual);
        }
    }
}
