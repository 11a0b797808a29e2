/*
 * Enumerations for connection type and status, leak test phases and results, flow units, cycle
 * test state and autotuning state. Description attributes hold the display text for the members
 * that carry one.
 */
using FCManometer;

namespace DorsaTra
{
    public enum eConnectionType
    {
        [System.ComponentModel.Description("Serial")]
        eSerial,
        [System.ComponentModel.Description("USB")]
        eUSB
    }


    public enum eConnectionStatus
    {
        [System.ComponentModel.Description("Desconectado")]
        eDISCONNECTED,
        [System.ComponentModel.Description("Conectando")]
        eCONNECTING,
        [System.ComponentModel.Description("Conectado")]
        eCONNECTED
    }

    /// <summary>
    /// Declaration order gives eIDLE the value 0 and eREPROVED_LEAK_BLEED the value 7.
    /// </summary>
    public enum eLeaktestState
    {
        [System.ComponentModel.Description("Parado")]
        eIDLE,
        [System.ComponentModel.Description("Regulando")]
        eFILL,
        [System.ComponentModel.Description("Estabilizando")]
        eSTAB,
        [System.ComponentModel.Description("Medindo")]
        eMEAS,
        [System.ComponentModel.Description("APROVADO")]
        eAPPROVED,
        [System.ComponentModel.Description("REPROVADO - Fora da pressão de teste")]
        eREPROVED_PRESSURE,
        [System.ComponentModel.Description("REPROVADO - VQ de FEED")]
        eREPROVED_LEAK_FEED,
        [System.ComponentModel.Description("REPROVADO - VQ de BLEED")]
        eREPROVED_LEAK_BLEED
    }
    /// <summary>
    /// 0->cc/minuto;
    /// 1->L/minuto;
    /// 2->cc/hora;
    /// 3->L/horas;
    /// </summary>
    public enum eFlowUnit
    {
        eCCM, eLPM, eCCH, eLPH
    }

    /// <summary>
    /// No member has an explicit value, so each number is the member's position from 0, running
    /// from eFUNIT_ML_MIN at 0 to eFUNIT_CM3_S at 13. Reordering the members changes those numbers.
    /// </summary>
    public enum eFlowUnits
    {
        eFUNIT_ML_MIN, eFUNIT_CM3_MIN, eFUNIT_CCM, eFUNIT_ML_H,
        eFUNIT_CM3_H, eFUNIT_CCH, eFUNIT_L_H, eFUNIT_L_MIN, eFUNIT_LPM, eFUNIT_M3_MIN, eFUNIT_M3_S, eFUNIT_MM3_S,
        eFUNIT_ML_S, eFUNIT_CM3_S
    }
    public enum eCycleTestState
    {
        eIDLE,eRUNNING
    }
    public enum eAutoTunningState
    {
        [System.ComponentModel.Description("Parado")]
        eIDLE, 
        [System.ComponentModel.Description("Analisando ruido")]
        eCHECK_NOISE
    }
}
