using System;
using System.Linq;

//-----------------------------------------------------------------------------
// * Índice * Posição * Tamanho * Descrição                   * Opções
// **********************************************************************
// * 1      * 1-2    * 2        * Fabricante/série          * FT = FTL400
// * 2      * 3      * 1        * Reserva                   * 0 = Reserva
// * 3      * 4-6    * 3        * Faixa de vazão máxima     * [ 2 dígitos significativos ][No. total de zeros que segue os dígitos = Vazão em kg/h]
// * 4      * 7      * 1        * Reserva                   * / = Reserva
// * 5      * 8      * 1        * Segmento reservado        * 0 = Reserva
// * 6      * 9      * 1        * Tipo de conexão do medidor* 1 = Flange, 2 = Rosca
// * 7      * 10     * 1        * Classe de pressão do medidor* 1 = 150, 2 = 300, 3 = 600
// * 8      * 11     * 1        * Sentido da vazão          * 0 = Unidirecional, 1 = Bidirecional
// * 9      * 12     * 1        * Tipo de aplicação         * 0 = Sólidos, 1 = Líq.<-80°C, 2 = Líq. >=-80°C, 3 = Vapor <150°C, 4 = Vapor >=150°C, 5 = Gás
// * 10     * 13     * 1        * Tipo de gás               * 0 = Mono/biatômico, 1 = Triatômico, 2 = Poliatômico polar, 3 = Poliatômico não polar, A = Mistura
// *        *        *          *                           * (caso o tipo de aplicação não seja gás, o código será 0)
// * 11     * 14     * 1        * Standarização com o gás   * 0 = Nenhum gás, 1 = N2, 2 = O2
// *        *        *          *                           * (caso o tipo de aplicação não seja gás, o código será 0)
// * 12     * 15     * 1        * Interface de comunicação   * Valor = Protocolo
// * 13     * 16-18  * 3        * Código especial           * 
//-----------------------------------------------------------------------------
namespace MTDModeling
{
  class cMTDModel
  {
    String model;
    String idRange;
    String idTipoConexao;
    String idPressaoMaxima;
    String idSentidoFluxo;
    String idTipoAplicacao;
    String idTipoGas;
    String idStandarizacao;
    String idInterfaceComunicacao;
    String codigoEspecial;
    double Range;
    int idxTipoConexao;
    int idxPressaoMaxima;
    int idxSentidoFluxo;
    int idxTipoAplicacao;
    int idxTipoGas;
    int idxStandarizacao;
    int idxInterfaceComunicacao;

    /// <summary>
    /// Zero-based offsets, one less than the one-based positions in the table above.
    /// </summary>
    const int RANGE_INDEX = 3;
    const int RANGE_LEN = 3;
    const int CONEXAO_INDEX = 8;
    const int CONEXAO_LEN = 1;
    const int PRESSAO_INDEX = 9;
    const int PRESSAO_LEN = 1;
    const int SENTIDO_INDEX = 10;
    const int SENTIDO_LEN = 1;
    const int APLICACAO_INDEX = 11;
    const int APLICACAO_LEN = 1;
    const int GAS_INDEX = 12;
    const int GAS_LEN = 1;
    const int STANDARIZACAO_INDEX = 13;
    const int STANDARIZACAO_LEN = 1;
    const int INTERFACE_INDEX = 14;
    const int INTERFACE_LEN = 1;
    const int ESPECIAL_INDEX = 15;
    const int ESPECIAL_LEN = 3;

    public cMTDModel()
    {
      model = "";
      idRange = "";
      idTipoConexao = "";
      idPressaoMaxima = "";
      idSentidoFluxo = "";
      idTipoAplicacao = "";
      idTipoGas = "";
      idStandarizacao = "";
      idInterfaceComunicacao = "";
      codigoEspecial = "";
      Range = 0.0;
      // -1 means no code has been parsed yet; the getters then return their defaults.
      idxTipoConexao = -1;
      idxPressaoMaxima = -1;
      idxSentidoFluxo = -1;
      idxTipoAplicacao = -1;
      idxTipoGas = -1;
      idxStandarizacao = -1;
      idxInterfaceComunicacao = -1;
    }

    /// <summary>
    /// On an invalid code it returns false and leaves every field as it was.
    /// </summary>
    public bool setModel(String smodel)
    {
      if (isModelValid(smodel))
      {
        // The text is kept as given, not uppercased, so any lowercase letters also reach the Index
        // lookups.
        model = smodel;
        idRange = model.Substring(RANGE_INDEX, RANGE_LEN);
        idTipoConexao = model.Substring(CONEXAO_INDEX, CONEXAO_LEN);
        idPressaoMaxima = model.Substring(PRESSAO_INDEX, PRESSAO_LEN);
        idSentidoFluxo = model.Substring(SENTIDO_INDEX, SENTIDO_LEN);
        idTipoAplicacao = model.Substring(APLICACAO_INDEX, APLICACAO_LEN);
        idTipoGas = model.Substring(GAS_INDEX, GAS_LEN);
        idStandarizacao = model.Substring(STANDARIZACAO_INDEX, STANDARIZACAO_LEN);
        idInterfaceComunicacao = model.Substring(INTERFACE_INDEX, INTERFACE_LEN);
        codigoEspecial = model.Substring(ESPECIAL_INDEX, ESPECIAL_LEN);
        // Two significant digits followed by as many zeros as the third digit: "153" gives 15 * 10^3
        // = 15000.
        Range = Double.Parse(idRange.Substring(0, 2)) * Math.Pow(10.0, Double.Parse(idRange.Substring(2, 1)));
        idxTipoConexao = cMTDModeling.TipoConexao.Index(idTipoConexao);
        idxPressaoMaxima = cMTDModeling.PressaoMaxima.Index(idPressaoMaxima);
        idxSentidoFluxo = cMTDModeling.SentidoFluxo.Index(idSentidoFluxo);
        idxTipoAplicacao = cMTDModeling.TipoAplicacao.Index(idTipoAplicacao);
        idxTipoGas = cMTDModeling.TipoGas.Index(idTipoGas);
        idxStandarizacao = cMTDModeling.Standarizacao.Index(idStandarizacao);
        idxInterfaceComunicacao = cMTDModeling.InterfaceComunicacao.Index(idInterfaceComunicacao);

        return true;
      }

      return false;
    }

    public bool isModelValid()
    {
      return isModelValid(model);
    }

    public static bool isModelValid(String smodel)
    {
      // Throws on a null argument; the uppercasing only affects the match, not the caller's
      // string.
      smodel = smodel.ToUpper();

      // Anchored only at the start, so longer codes pass and only the first 17 characters are
      // checked, while setModel reads 18 characters from index 0, so a 17-character match makes
      // its last Substring throw. The comma inside the class is allowed as a literal character.
      System.Text.RegularExpressions.Regex re = new System.Text.RegularExpressions.Regex(@"^FT[0-9]{4}/[A-F,0-9]{10}");

      return re.IsMatch(smodel);
    }

    public double getRange()
    {
      return Range;
    }

    /// <summary>
    /// Gives 0 until a valid model is set.
    /// </summary>
    public double getTemperaturaDeStandarizacao()
    {
      if (idxStandarizacao >= 0)
      {
        return cMTDModeling.Standarizacao.Info(idxStandarizacao).ValorTemperatura;
      }

      return 0.0;
    }

    /// <summary>
    /// Gives eNENHUMA until a valid model is set.
    /// </summary>
    public cMTDModeling.eInterfaceComunicacao getInterfaceComunicacao()
    {
      if (idxInterfaceComunicacao >= 0)
      {
        return cMTDModeling.InterfaceComunicacao.Info(idxInterfaceComunicacao).Interface;
      }

      return cMTDModeling.eInterfaceComunicacao.eNENHUMA;
    }
  }
}
