using System.Diagnostics;
using System.Threading.Tasks;

namespace DorsaTra.AutoTunning
{
    partial class cNoiseMeter
    {
        eNoiseMeterState NoiseMeterState = eNoiseMeterState.eIDLE;
        cREPiTEXNet REPi;
        bool needStop;
        Task TheTask;
        Stopwatch timer = new Stopwatch();
        double highestNoise;
        int checkCount;
        /// <summary>
        /// Peak noise of the last measurement that reached DONE.
        /// </summary>
        public double NoiseMeter { get; private set; }
    }
}
