/*
 * A static catalog of product-model options. For each kind of option (connection type, maximum
 * pressure, flow direction, application type, gas, standardization temperature and communication
 * interface) it declares an enum, a list of info records pairing each enum value with a
 * one-character Id and a display text, and a static lookup object built over that list. cModelBase
 * does the lookups by position or by Id. Static field initializers run in textual order and each
 * lookup's constructor reads its list field, so every list must stay declared above the lookup
 * that uses it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MTDModeling
{
    static class cMTDModeling
    {
        /// <summary>
        /// The members are declared in the same order as the entries of TipoConexaoColection, so
        /// each member's integer value equals its list index and Info((int)value) finds its entry.
        /// </summary>
        public enum eTipoConexao
        {
            eManifold,
            eM6,
            e1_8_BSP,
            e1_4_BSP,
            e3_8_BSP,
            e1_2_BSP,
            e3_4_BSP,
            e1_BSP,
            e3_8_BSP_ESTENDIDO,
        }

        /// <summary>
        /// Ids are the strings "0" to "8". Info(String) and Index compare them with ordinal,
        /// case-sensitive ==, so "4" finds the 3/8” BSP entry at index 4. cTipoConexao holds this
        /// same list object, so changes made to the list later are visible through TipoConexao.
        /// </summary>
        public static List<cTipoConexaoInfo> TipoConexaoColection = new List<cTipoConexaoInfo>()
        {
            new cTipoConexaoInfo(eTipoConexao.eManifold,      "0", "Manifold"),
            new cTipoConexaoInfo(eTipoConexao.eM6,            "1", "M6"),
            new cTipoConexaoInfo(eTipoConexao.e1_8_BSP,       "2", "1/8” BSP"),
            new cTipoConexaoInfo(eTipoConexao.e1_4_BSP,       "3", "1/4” BSP"),
            new cTipoConexaoInfo(eTipoConexao.e3_8_BSP,       "4", "3/8” BSP"),
            new cTipoConexaoInfo(eTipoConexao.e1_2_BSP,       "5", "1/2” BSP"),
            new cTipoConexaoInfo(eTipoConexao.e3_4_BSP,       "6", "3/4” BSP"),
            new cTipoConexaoInfo(eTipoConexao.e1_BSP,         "7", "1” BSP"),
            new cTipoConexaoInfo(eTipoConexao.e3_8_BSP_ESTENDIDO, "8", "3/8” BSP estendido"),
           };

        /// <summary>
        /// If this line were moved above TipoConexaoColection, its constructor would receive a null
        /// list, because static fields are initialized in textual order.
        /// </summary>
        public static cTipoConexao TipoConexao = new cTipoConexao();

        public enum ePressaoMaxima
        {
            e2BAR,
            e8BAR,
            e20BAR,
        }

        /// <summary>
        /// Pressure ratings use Ids "0" to "2", in the same order as ePressaoMaxima.
        /// </summary>
        public static List<cPressaoMaximaInfo> PressaoMaximaColection = new List<cPressaoMaximaInfo>()
        {
            new cPressaoMaximaInfo(ePressaoMaxima.e2BAR,    "0", "2 bar"),
            new cPressaoMaximaInfo(ePressaoMaxima.e8BAR,    "1", "8 bar"),
            new cPressaoMaximaInfo(ePressaoMaxima.e20BAR,   "2", "20 bar"),
       };

        public static cPressaoMaxima PressaoMaxima = new cPressaoMaxima();

        public enum eSentidoFluxo
        {
            eUNIDIRECIONAL,
            eBIDIRECIONAL,
        }


        /// <summary>
        /// Flow directions use Ids "0" and "1", in enum order.
        /// </summary>
        public static List<cSentidoFluxoInfo> SentidoFluxoColection = new List<cSentidoFluxoInfo>()
        {
            new cSentidoFluxoInfo(eSentidoFluxo.eUNIDIRECIONAL, "0", "Unidirecional"),
            new cSentidoFluxoInfo(eSentidoFluxo.eBIDIRECIONAL, "1", "Bidirecional"),

       };

        public static cSentidoFluxo SentidoFluxo = new cSentidoFluxo();

        public enum eTipoAplicacao
        {
            eINDUSTRIAL,
            eMEDICA,
        }


        /// <summary>
        /// Holds the application types; cTipoAplicacao is the class that reads this list.
        /// </summary>
        public static List<cTipoAplicacaoInfo> SentidoAplicacaoColection = new List<cTipoAplicacaoInfo>()
        {
            new cTipoAplicacaoInfo(eTipoAplicacao.eINDUSTRIAL, "0", "Industrial"),
            new cTipoAplicacaoInfo(eTipoAplicacao.eMEDICA, "1", "Médica"),

       };

        public static cTipoAplicacao TipoAplicacao = new cTipoAplicacao();

        public enum eTipoGas
        {
            eAR_COMPRIMIDO_NITROGENIO,
            eARGONIO,
            eACETILENO,
            eBUTANO,
            eMONOXIDO_DE_CARBONO,
            eDIOXIDO_DE_CARBONO,
            eNEON,
            eHELIO,
            eHIDROGENIO,
            eMETANO,
            eOXIDO_NITROSO,
            eOXIGENIO,
            ePROPANO,
            eGLP,
            eHEXAF_SULF,
            eGAS_NATURAL
        }


        /// <summary>
        /// Ids run "0" to "9" and then "A" to "F", one hexadecimal digit per gas, so Index("A")
        /// returns 10 and Info("a") returns null.
        /// </summary>
        public static List<cTipoGasInfo> TipoGasColection = new List<cTipoGasInfo>()
        {
            new cTipoGasInfo(eTipoGas.eAR_COMPRIMIDO_NITROGENIO, "0", "Ar comprimido/Nitrogênio"),    
            new cTipoGasInfo(eTipoGas.eARGONIO                 , "1", "Argônio"),                    
            new cTipoGasInfo(eTipoGas.eACETILENO               , "2", "Acetileno"),                  
            new cTipoGasInfo(eTipoGas.eBUTANO                  , "3", "Butano"),                     
            new cTipoGasInfo(eTipoGas.eMONOXIDO_DE_CARBONO     , "4", "Monóxido de Carbono"),        
            new cTipoGasInfo(eTipoGas.eDIOXIDO_DE_CARBONO      , "5", "Dióxido de Carbono"),         
            new cTipoGasInfo(eTipoGas.eNEON                    , "6", "Neon"),                       
            new cTipoGasInfo(eTipoGas.eHELIO                   , "7", "Hélio"),                      
            new cTipoGasInfo(eTipoGas.eHIDROGENIO              , "8", "Hidrogênio"),                 
            new cTipoGasInfo(eTipoGas.eMETANO                  , "9", "Metano"),                     
            new cTipoGasInfo(eTipoGas.eOXIDO_NITROSO           , "A", "Oxido Nitroso"),              
            new cTipoGasInfo(eTipoGas.eOXIGENIO                , "B", "Oxigênio"),                   
            new cTipoGasInfo(eTipoGas.ePROPANO                 , "C", "Propano"),                    
            new cTipoGasInfo(eTipoGas.eGLP                     , "D", "GLP"),                        
            new cTipoGasInfo(eTipoGas.eHEXAF_SULF              , "E", "Hexaf.Sulf."),                
            new cTipoGasInfo(eTipoGas.eGAS_NATURAL             , "F", "Gás Natural")                 
       };

        public static cTipoGas TipoGas = new cTipoGas();

        public enum eStandarizacao
        {
            e0,
            e15,
            e20,
            e21
        }


        /// <summary>
        /// Besides its Id and text, each entry carries its temperature as a double, here 0, 15, 20
        /// or 21, which can be read through ValorTemperatura.
        /// </summary>
        public static List<cStandarizacaoInfo> StandarizacaoColection = new List<cStandarizacaoInfo>()
        {
            new cStandarizacaoInfo(eStandarizacao.e0,  0.0,  "0", "0 ºC"),
            new cStandarizacaoInfo(eStandarizacao.e15, 15.0,  "1", "15 ºC"),
            new cStandarizacaoInfo(eStandarizacao.e20, 20.0,  "2", "20 ºC"),
            new cStandarizacaoInfo(eStandarizacao.e21, 21.0,  "3", "21 ºC"),
       };

        public static cStandarizacao Standarizacao = new cStandarizacao();

        public enum eInterfaceComunicacao
        {
            eNENHUMA,
            eRS232_EM1,
            eTTL_TEXNET,
            eRS232_TEXNET
        };

        /// <summary>
        /// Interfaces use Ids "0" to "3", in enum order.
        /// </summary>
        public static List<cInterfaceComunicacaoInfo> InterfaceComunicacaoColection = new List<cInterfaceComunicacaoInfo>()
        {
            new cInterfaceComunicacaoInfo(eInterfaceComunicacao.eNENHUMA, "0", "Sem Interface Adicional(Apenas I2C)"),
            new cInterfaceComunicacaoInfo(eInterfaceComunicacao.eRS232_EM1, "1", "Serial RS-232 (Protocolo EM1)"),
            new cInterfaceComunicacaoInfo(eInterfaceComunicacao.eTTL_TEXNET, "2", "Serial TTL(Protocolo TEXnet)"),
            new cInterfaceComunicacaoInfo(eInterfaceComunicacao.eRS232_TEXNET, "3", "Serial RS-232 (Protocolo TEXnet)")
       };

        public static cInterfaceComunicacao InterfaceComunicacao = new cInterfaceComunicacao();

        /// <summary>
        /// The shared base of every info record. Id is the key for Info(String) and Index, so
        /// changing it through the setter changes how that record is found.
        /// </summary>
        public class cMTDModelBaseInfo
        {
            protected String _Id;
            protected String _Descricao;

            public cMTDModelBaseInfo(String Id, String Descricao)
            {
                _Id = Id;
                _Descricao = Descricao;
            }

            public String Id
            {
                get
                {
                    return _Id;
                }
                set
                {
                    _Id = value;
                }
            }

            public String Descricao
            {
                get
                {
                    return _Descricao;
                }
                set
                {
                    _Descricao = value;
                }
            }

        }

        public class cModelBase<TipoInfo> where TipoInfo : cMTDModelBaseInfo
        {
            /// <summary>
            /// The constructor stores the caller's list itself, not a copy.
            /// </summary>
            private List<TipoInfo> ListaInformacoes;

            public cModelBase(List<TipoInfo>ListaInfo)
            {
                ListaInformacoes = ListaInfo;
            }

            /// <summary>
            /// Only the upper bound is checked. An index at or past Count returns default, which is
            /// null for these record classes, while a negative index reaches the list indexer,
            /// which throws ArgumentOutOfRangeException.
            /// </summary>
            public TipoInfo Info(int i)
            {
                if (i < ListaInformacoes.Count())
                {
                    return ListaInformacoes[i];
                }
                else
                {
                    return default(TipoInfo);
                }
            }

            /// <summary>
            /// A linear search: on duplicate Ids the first match wins, and it returns null when
            /// nothing matches.
            /// </summary>
            public TipoInfo Info(String Id)
            {
                for (int i = 0; i < ListaInformacoes.Count(); i++)
                {
                    if (ListaInformacoes[i].Id == Id)
                        return ListaInformacoes[i];
                }

                return default(TipoInfo);

            }

            /// <summary>
            /// Uses the same search as Info(String) but returns the position, or -1 when the Id is
            /// absent.
            /// </summary>
            public Int32 Index(String Id)
            {
                for (int i = 0; i < ListaInformacoes.Count(); i++)
                {
                    if (ListaInformacoes[i].Id == Id)
                        return i;
                }

                return -1;
            }

            /// <summary>
            /// Collects the Descricao values in list order into a new array.
            /// </summary>
            private String[] Descricoes()
            {
                List<String> Descricao = new List<String>();
                for(int i = 0; i < ListaInformacoes.Count(); i++)
                {
                    Descricao.Add(ListaInformacoes[i].Descricao);
                }
                return Descricao.ToArray();

            }
        }


        public class cTipoConexaoInfo : cMTDModelBaseInfo
        {
            private eTipoConexao _Tipo;

            /// <summary>
            /// Id and Descricao go to the base class; the enum value is kept only in this record.
            /// </summary>
            public cTipoConexaoInfo(eTipoConexao Tipo, String Id, String Descricao) : base(Id, Descricao)
            {
                _Tipo = Tipo;
            }

            private eTipoConexao Tipo
            {
                get
                {
                    return _Tipo;
                }
                set
                {
                    _Tipo = value;
                }
            }
        }

        /// <summary>
        /// Binds the lookup to TipoConexaoColection.
        /// </summary>
        public class cTipoConexao : cModelBase<cTipoConexaoInfo>
        {
            public cTipoConexao() : base(TipoConexaoColection)
            {

            }
        }

        public class cPressaoMaximaInfo : cMTDModelBaseInfo
        {
            private ePressaoMaxima _PressaoMaxima;

            /// <summary>
            /// Stores the pressure enum next to the base Id and text.
            /// </summary>
            public cPressaoMaximaInfo(ePressaoMaxima PressaoMaxima, String Id, String Descricao) : base(Id, Descricao)
            {
                _PressaoMaxima = PressaoMaxima;
            }

            private ePressaoMaxima PressaoMaxima
            {
                get
                {
                    return _PressaoMaxima;
                }
                set
                {
                    _PressaoMaxima = value;
                }
            }
        }

        /// <summary>
        /// Binds the lookup to PressaoMaximaColection.
        /// </summary>
        public class cPressaoMaxima : cModelBase<cPressaoMaximaInfo>
        {
            public cPressaoMaxima() : base(PressaoMaximaColection)
            {

            }
        }

        public class cSentidoFluxoInfo : cMTDModelBaseInfo
        {
            private eSentidoFluxo _Sentido;

            /// <summary>
            /// Stores the flow enum next to the base Id and text.
            /// </summary>
            public cSentidoFluxoInfo(eSentidoFluxo Sentido, String Id, String Descricao) : base(Id, Descricao)
            {
                _Sentido = Sentido;
            }

            private eSentidoFluxo Sentido
            {
                get
                {
                    return _Sentido;
                }
                set
                {
                    _Sentido = value;
                }
            }
        }

        /// <summary>
        /// Binds the lookup to SentidoFluxoColection.
        /// </summary>
        public class cSentidoFluxo : cModelBase<cSentidoFluxoInfo>
        {
            public cSentidoFluxo() : base(SentidoFluxoColection)
            {

            }
        }

        public class cTipoAplicacaoInfo : cMTDModelBaseInfo
        {
            private eTipoAplicacao _Aplicacao;

            /// <summary>
            /// Stores the application enum next to the base Id and text.
            /// </summary>
            public cTipoAplicacaoInfo(eTipoAplicacao Aplicacao, String Id, String Descricao) : base(Id, Descricao)
            {
                _Aplicacao = Aplicacao;
            }

            private eTipoAplicacao Aplicacao
            {
                get
                {
                    return _Aplicacao;
                }
                set
                {
                    _Aplicacao = value;
                }
            }
        }

        /// <summary>
        /// Binds the lookup to SentidoAplicacaoColection.
        /// </summary>
        public class cTipoAplicacao : cModelBase<cTipoAplicacaoInfo>
        {
            public cTipoAplicacao() : base(SentidoAplicacaoColection)
            {

            }
        }

        public class cTipoGasInfo : cMTDModelBaseInfo
        {
            private eTipoGas _Tipo;

            /// <summary>
            /// Stores the gas enum next to the base Id and text.
            /// </summary>
            public cTipoGasInfo(eTipoGas Tipo, String Id, String Descricao) : base(Id, Descricao)
            {
                _Tipo = Tipo;
            }

            private eTipoGas Tipo
            {
                get
                {
                    return _Tipo;
                }
                set
                {
                    _Tipo = value;
                }
            }
        }

        /// <summary>
        /// Binds the lookup to TipoGasColection.
        /// </summary>
        public class cTipoGas : cModelBase<cTipoGasInfo>
        {
            public cTipoGas() : base(TipoGasColection)
            {

            }
        }

        public class cStandarizacaoInfo : cMTDModelBaseInfo
        {
            private eStandarizacao _Temperatura;
            private double _ValorTemperatura;


            /// <summary>
            /// The argument order differs from the other records: the enum and the temperature
            /// value come before Id and Descricao.
            /// </summary>
            public cStandarizacaoInfo(eStandarizacao Temperatura, double ValorTemperatura, String Id, String Descricao) : base(Id, Descricao)
            {
                _Temperatura = Temperatura;
                _ValorTemperatura = ValorTemperatura;

            }

            /// <summary>
            /// Unlike the connection, pressure, flow, application and gas records, which keep their
            /// enum in a private property, this record and the interface record expose theirs
            /// publicly.
            /// </summary>
            public eStandarizacao Temperatura
            {
                get
                {
                    return _Temperatura;
                }
                set
                {
                    _Temperatura = value;
                }
            }

            /// <summary>
            /// The numeric temperature matching Descricao, for example 15.0 for "15 ºC".
            /// </summary>
            public double ValorTemperatura
            {
                get
                {
                    return _ValorTemperatura;
                }
                set
                {
                    _ValorTemperatura = value;
                }
            }

        }

        /// <summary>
        /// Binds the lookup to StandarizacaoColection.
        /// </summary>
        public class cStandarizacao : cModelBase<cStandarizacaoInfo>
        {
            public cStandarizacao() : base(StandarizacaoColection)
            {

            }
        }

        public class cInterfaceComunicacaoInfo : cMTDModelBaseInfo
        {
            private eInterfaceComunicacao _Interface;

            /// <summary>
            /// Stores the interface enum next to the base Id and text.
            /// </summary>
            public cInterfaceComunicacaoInfo(eInterfaceComunicacao Interface, String Id, String Descricao) : base(Id, Descricao)
            {
                _Interface = Interface;
            }

            public eInterfaceComunicacao Interface
            {
                get
                {
                    return _Interface;
                }
                set
                {
                    _Interface = value;
                }
            }

        }

        /// <summary>
        /// Binds the lookup to InterfaceComunicacaoColection.
        /// </summary>
        public class cInterfaceComunicacao : cModelBase<cInterfaceComunicacaoInfo>
        {
            public cInterfaceComunicacao() : base(InterfaceComunicacaoColection)
            {

            }
        }

    }
}
