/*
 * Defines the named states, step sequences, directions and unit codes for pressure calibration,
 * pressure adjustment and a pressure response test. Every member except those of the two unit
 * enums carries a Portuguese Description attribute holding its display text. The status enums give
 * coarse progress, while the step enums list a finer sequence in order: stand-by, outputs,
 * regulators, stabilization, exhaust, next step and finish, ending in a done or error state.
 */
namespace DorsaTra
{
    /// <summary>
    /// Values are explicit, 0 to 2, so reordering the members keeps each number.
    /// </summary>
    public enum ePressureCalibrationDirection
    {
        [System.ComponentModel.Description("Sentido positivo")]
        ePOSITIVE = 0,
        [System.ComponentModel.Description("Sentido negativo")]
        eNEGATIVE = 1,
        [System.ComponentModel.Description("Bidirecional")]
        eBIDIRECTIONAL = 2
    }
    /// <summary>
    /// The numbers differ from ePressureAdjustStatus, where 3 is eDONE and 4 is eERROR. Casting a
    /// raw value from one status enum to the other therefore changes its meaning: 3 is a failed run
    /// here but a finished run there.
    /// </summary>
    public enum ePressureCalibrationStatus
    {
        [System.ComponentModel.Description("Parado")]
        eSTAND_BY = 0,
        [System.ComponentModel.Description("Ajustando vazão")]
        eWAITTING_FLOW = 1,
        [System.ComponentModel.Description("Aguardando próximo passo")]
        eREADY_FOR_NEXT_STEP = 2,
        [System.ComponentModel.Description("Concluído - REPROVADO")]
        eDONE_FAIL = 3,
        [System.ComponentModel.Description("Concluído - AROVADO")]
        eDONE_SUCCESS = 4,
        [System.ComponentModel.Description("Erro")]
        eERROR = 5
    }
    /// <summary>
    /// Only eSTAND_BY is numbered, so the rest count up from it, eSET_OUTPUTS = 1 through eERROR =
    /// 11. Inserting a member shifts every later value. Each step and its delay step share one
    /// description, so the displayed text cannot tell them apart.
    /// </summary>
    public enum ePressureCalibrationStep
    {
        [System.ComponentModel.Description("Parado")]
        eSTAND_BY = 0,     
        [System.ComponentModel.Description("Acionando saidas digitais")]
        eSET_OUTPUTS,
        [System.ComponentModel.Description("Acionando saidas digitais")]
        eSET_OUTPUTS_DELAY,
        [System.ComponentModel.Description("Ajustando vazão")]
        eSET_REGULATORS,
        [System.ComponentModel.Description("Aguardando estabilização")]
        eWAIT_STAB,
        [System.ComponentModel.Description("Acionando escape")]
        eEXHAUST,
        [System.ComponentModel.Description("Acionando escape")]
        eEXHAUST_DELAY,
        [System.ComponentModel.Description("Próximo passo")]
        eNEXT_STEP,
        [System.ComponentModel.Description("Finalizando")]
        eFINISH,
        [System.ComponentModel.Description("Concluído - REPROVADO")]
        eDONE_FAIL,
        [System.ComponentModel.Description("Concluído - APROVADO")]
        eDONE_SUCCESS,
        [System.ComponentModel.Description("Erro")]
        eERROR
    }

    /// <summary>
    /// The codes run 0x00 to 0x0a, eleven units, and are explicit so that reordering keeps each
    /// code.
    /// </summary>
    public enum ePressureUnits { ePUNIT_PA = 0x00, ePUNIT_KPA = 0x01, ePUNIT_MPA = 0x02, ePUNIT_HPA = 0x03, ePUNIT_BAR = 0x04, ePUNIT_MBAR = 0x05, ePUNIT_PSI = 0x06, ePUNIT_MMH2O = 0x07, ePUNIT_CMH2O = 0x08, ePUNIT_KGF = 0x09, ePUNIT_MMHG = 0x0a };
    public enum ePressureAdjustDirection
    {
        [System.ComponentModel.Description("Sentido positivo")]
        ePOSITIVE = 0,
        [System.ComponentModel.Description("Sentido negativo")]
        eNEGATIVE,  
        [System.ComponentModel.Description("Bidirecional")]
        eBIDIRECTIONAL,        
    }
    public enum ePressureAdjustStatus
    {
        [System.ComponentModel.Description("Parado")]
        eSTAND_BY = 0,
        [System.ComponentModel.Description("Ajustando pressão")]
        eWAITTING_FLOW = 1,
        [System.ComponentModel.Description("Aguardando próximo passo")]
        eREADY_FOR_NEXT_STEP = 2,
        [System.ComponentModel.Description("Concluído")]
        eDONE = 3,
        [System.ComponentModel.Description("Erro")]
        eERROR = 4
    }
    /// <summary>
    /// Matches the calibration steps except for eSET_CONFIGURATIONS at 1, which makes eSET_OUTPUTS
    /// 2 here against 1 there. A single eDONE replaces the fail/success pair, which leaves eERROR
    /// at 11 in both enums.
    /// </summary>
    public enum ePressureAdjustStep
    {
        [System.ComponentModel.Description("Parado")]
        eSTAND_BY = 0,
        [System.ComponentModel.Description("Enviando configurações")]
        eSET_CONFIGURATIONS,
        [System.ComponentModel.Description("Acionando saidas digitais")]
        eSET_OUTPUTS,
        [System.ComponentModel.Description("Acionando saidas digitais")]
        eSET_OUTPUTS_DELAY,
        [System.ComponentModel.Description("Ajustando pressão")]
        eSET_REGULATORS,
        [System.ComponentModel.Description("Aguardando estabilização")]
        eWAIT_STAB,
        [System.ComponentModel.Description("Acionando escape")]
        eEXHAUST,
        [System.ComponentModel.Description("Acionando escape")]
        eEXHAUST_DELAY,
        [System.ComponentModel.Description("Próximo passo")]
        eNEXT_STEP,
        [System.ComponentModel.Description("Finalizando")]
        eFINISH,
        [System.ComponentModel.Description("Concluído")]
        eDONE,        
        [System.ComponentModel.Description("Erro")]
        eERROR
    }
    /// <summary>
    /// Counts from eIDLE = 0 to eREPROVED = 7 and ends in two outcomes, approved and reproved.
    /// </summary>
    public enum eResponsetestState
    {
        [System.ComponentModel.Description("Parado")]
        eIDLE = 0,
        [System.ComponentModel.Description("Zerando regulador")]
        eZERO,
        [System.ComponentModel.Description("Definindo setpoint")]
        eSET_PRESSURE,
        [System.ComponentModel.Description("Regulando")]
        eREGULATING,
        [System.ComponentModel.Description("Medindo")]
        eWATCH_OVERSHOOT,
        [System.ComponentModel.Description("Estabilizando")]
        eWAIT_STABLE,
        [System.ComponentModel.Description("APROVADO")]
        eAPPROVED,
        [System.ComponentModel.Description("REPROVADO")]
        eREPROVED,
    };
    /// <summary>
    /// Has only one member, eCELCIUS with value 0.
    /// </summary>
    public enum eTemperatureUnits { eCELCIUS = 0x00 };
}
