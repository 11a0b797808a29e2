namespace DorsaTra.AutoTunning
{
    /// <summary>
    /// Auto-tuner state and the container values it starts from. A value marked manual is kept as
    /// given instead of being tuned.
    /// </summary>
    public class cAutoTunning
    {
        public enum eAutoTunningState
        {
            [System.ComponentModel.Description("Parado")]
            eIDLE
        }
        public eAutoTunningState state = eAutoTunningState.eIDLE;
        public float containerGlobalAttenuation;
        public float containerTransitionDelay;
        public float containerTransitionRate;
        public bool globalAttenuationManual;
        public bool contDelayManual;
        public bool contTransRateManual;
    }
}
